/*
 * Declares builders that turn file paths and options into Maven command-line argument strings.
 */
namespace Peldera.SourceResolver.Maven.CommandGenerator;

internal interface IMavenCommandGenerator
{
    string BuildArgs(string configFilePath, string additionalArguments);

    /// <summary>
    /// Only the dependency variant takes the private-repository flag.
    /// </summary>
    string BuildResolveDependenciesNativeApiArgs(string relativeFilePath, string localRepositoryFolder, string outputFilePath, bool ignorePrivateRepos);

    string BuildResolveRepositoriesNativeApiArgs(string relativeFilePath, string localRepositoryFolder, string outputFilePath);
}
