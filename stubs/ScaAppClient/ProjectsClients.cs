// Stand-in for the cloud risk service's project clients, over the projects the data folder holds (see StubData).
using ScaAppClient.Exceptions;

namespace ScaAppClient.ServiceClients.BrimeDorProjects
{
    public interface IBrimeDorProjectsClient
    {
        Task<Guid> GetProjectAsync(string projectName);
    }

    public class BrimeDorProjectsClient : IBrimeDorProjectsClient
    {
        public Task<Guid> GetProjectAsync(string projectName) =>
            Task.FromResult(StubData.Projects().FirstOrDefault(p => p.Name == projectName)?.Id ?? Guid.Empty);
    }
}

namespace ScaAppClient.ServiceClients.CxOneProjects
{
    public interface ICxOneProjectsClient
    {
        Task ToggleExploitablePath(Guid projectId, bool enabled);
    }

    public class CxOneProjectsClient : ICxOneProjectsClient
    {
        public Task ToggleExploitablePath(Guid projectId, bool enabled)
        {
            var projects = StubData.Projects();
            var index = projects.FindIndex(p => p.Id == projectId);
            if (index < 0) throw new ScaAppClientException($"The risk service stand-in holds no project {projectId}.");
            projects[index] = projects[index] with { ExploitablePath = enabled };
            StubData.Write("projects.json", projects);
            return Task.CompletedTask;
        }
    }
}
