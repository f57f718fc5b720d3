using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using Octokit.Internal;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.GitHubClientBalancer;
using Peldera.SourceResolver.GitHubClientBalancer.Autofac;
using Xunit;

namespace ScaResolver.Tests.GitHub;

/// <summary>
/// Tests in this collection change process environment variables, so they must not run in parallel
/// with each other.
/// </summary>
[Collection("Environment")]
public class ClientBalancerTests
{
    [Fact]
    public void HandsOutLeastRecentlyUsedClient()
    {
        var saved = Environment.GetEnvironmentVariable("GithubToken");
        var builder = new ContainerBuilder();
        try
        {
            // Two clients are expected from this one value.
            Environment.SetEnvironmentVariable("GithubToken", "token1-token2");
            builder.RegisterGithubClientBalancer();
        }
        finally
        {
            // The variable is restored before Build, so the test relies on the tokens being read
            // while the balancer is registered.
            Environment.SetEnvironmentVariable("GithubToken", saved);
        }
        builder.RegisterInstance(new ExtendedLogger(NullLogger.Instance)).As<IExtendedLogger>();
        using var container = builder.Build();
        var balancer = container.Resolve<IClientBalancer<GithubServiceClient>>();
        balancer.CreateClients(new HttpClientAdapter(() => new HttpClientHandler()));
        var (first, second) = (balancer.GetClients()[0], balancer.GetClients()[1]);

        Assert.Equal(2, balancer.GetClients().Count);
        Assert.Same(first, balancer.GetClient());
        // Clients are handed out by oldest timestamp: after first is set to +1s, second is older;
        // after second is set to +2s, first is older again.
        balancer.UpdateClient(first.Id, DateTime.UtcNow.AddSeconds(1));
        Assert.Same(second, balancer.GetClient());
        balancer.UpdateClient(second.Id, DateTime.UtcNow.AddSeconds(2));
        Assert.Same(first, balancer.GetClient());
    }
}
