using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.MicroserviceCommunication;
using Xunit;

namespace ScaResolver.Tests.FeatureFlags;

[Collection("Environment")]
public class FeatureFlagsTests
{
    private sealed class ServiceRequest : ICurrentAuthenticationProvider, IRequestContextAccessor
    {
        public string GetTenantId() => "tenant";
        public string GetUserId() => "";
        public IEnumerable<string>? GetUserTeams() => null;
        public bool IsServiceRequest() => true;
        public RequestContext RequestContext { get; } = new();
    }

    private static IContainer Build(string file)
    {
        var variables = new Dictionary<string, string?>
        {
            ["FeatureFlagStrategy"] = "SplitioLocalFile", ["FeatureFlagsApiKey"] = "localhost", ["FeatureFlagsLocalFileLocation"] = file
        };
        var saved = variables.Keys.ToDictionary(k => k, Environment.GetEnvironmentVariable);
        try
        {
            foreach (var (name, value) in variables) Environment.SetEnvironmentVariable(name, value);
            var builder = new ContainerBuilder();
            builder.RegisterFeatureFlags();
            builder.RegisterInstance(new ExtendedLogger(NullLogger.Instance)).As<IExtendedLogger>();
            builder.RegisterType<ServiceRequest>().As<ICurrentAuthenticationProvider>().As<IRequestContextAccessor>();
            return builder.Build();
        }
        finally
        {
            foreach (var (name, value) in saved) Environment.SetEnvironmentVariable(name, value);
        }
    }

    [Fact]
    public void LocalFileFlagsAreEvaluated()
    {
        var file = Path.GetTempFileName();
        File.WriteAllLines(file, ["# treatments", "delta-scan on", "quick-analysis off"]);
        using var container = Build(file);
        var evaluator = container.Resolve<IFeatureFlagsEvaluator>();

        Assert.True(evaluator.IsFlagEnabled("delta-scan"));
        Assert.False(evaluator.IsFlagEnabled("quick-analysis"));
        Assert.Equal("control", evaluator.EvaluateFlag("unknown"));
    }
}
