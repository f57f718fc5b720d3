/*
 * Runs one scan through a container built like the program's, with a log provider recording every
 * entry, and checks the tool versions it reports for four execution environments. PATH is swapped
 * before the scan, and both its restore and the deletion of the temporary project sit in a finally
 * block, so a failing scan still leaves the process environment as it found it.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Peldera.Infra;
using Peldera.Logging.Registration;
using Peldera.MicroserviceCommunication.Registration;
using Peldera.SourceResolver;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.ScaResolver;
using Xunit;

namespace ScaResolver.Tests.Sandboxes;

/// <summary>
/// xUnit runs tests of one collection one after another, which matters here because the test
/// replaces the process-wide PATH.
/// </summary>
[Collection("Environment")]
public class ToolVersionsTests
{
    [Fact]
    public async Task ScanRecordsTheVersionsOfTheGivenEnvironmentsTools()
    {
        var project = Directory.CreateTempSubdirectory("tool-versions").FullName;
        var path = Environment.GetEnvironmentVariable("PATH");
        // The scan looks tools up through PATH, so the folder StubFolders gives for CocoaPods must
        // be on it before the container resolves anything.
        Environment.SetEnvironmentVariable("PATH", StubFolders.OnPath("CocoaPods"));
        var log = new LogRecorder();
        var builder = new ContainerBuilder();
        var services = new ServiceCollection();
        // Adding the recorder as a logging provider is what lets the assertions below read the
        // structured entries the scan logs.
        services.AddLogging(b => b.AddProvider(log));
        services.RegisterPelderaLoggerDependencies().RegisterMicroserviceCommunication();
        builder.Populate(services);
        builder.RegisterInstance(ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>()).As<ISourceResolverConfiguration>();
        builder.RegisterModule<ScaResolverRegistrar>();
        try
        {
            using var container = builder.Build();
            await container.Resolve<ISourceResolver>().ScanProjectAsync(project, new ScanArguments { ProjectName = "project", ShouldResolveDependenciesLocally = true },
                [ExecutionEnvironment.Npm7, ExecutionEnvironment.CocoaPods, ExecutionEnvironment.PipPython311, ExecutionEnvironment.GradleJdk17]);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(project, true);
        }

        // Keys join the environment and package manager dimensions, so one environment can add two
        // keys: PipPython311 reports both Pip and Python. ToDictionary throws if one pair is
        // logged twice.
        var versions = log.Entries.Where(e => e.GetValueOrDefault("Name") is "ExecutionEnvironmentInfo")
            .Select(e => (Dictionary<string, string>)e["Dimensions"]!)
            .ToDictionary(d => $"{d["execution_environment"]} {d["package_manager"]}", d => d["version"]);
        Assert.Equal(["CocoaPods:latest CocoaPods", "GradleJdk17:17 Gradle", "Npm:7 Npm", "PipPython311:3.11 Pip", "PipPython311:3.11 Python"], versions.Keys.Order());
        Assert.Equal("1.16.2", versions["CocoaPods:latest CocoaPods"]);
        // Npm and Gradle versions come from whatever tools are installed, so only their dotted
        // numeric shape is checked.
        Assert.Matches(@"^\d+(\.\d+)+$", versions["Npm:7 Npm"]);
        Assert.Matches(@"^\d+(\.\d+)+$", versions["GradleJdk17:17 Gradle"]);
    }
}
