/*
 * Builds the full resolver from its registrar over Microsoft DI logging and messaging, with
 * configuration read from environment variables set in the constructor and in Start. Set stores
 * each variable's earlier value once, and Dispose restores it. The command-line tools on PATH keep
 * containers, pods and execs in state.json under the CONTAINER_TOOLS_STATE folder, which State
 * reads back. Each test creates the sandbox, runs Prepare again and creates package-manager
 * containers, then checks names, images, labels, execs or logged events. The "Environment"
 * collection keeps these tests from running in parallel with others in that collection.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Peldera.CommandLineExecution.Autofac;
using Peldera.Infra;
using Peldera.Logging.Registration;
using Peldera.MicroserviceCommunication.Registration;
using Peldera.SourceResolver;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Interfaces;
using Peldera.SourceResolver.SandboxManagement;
using Xunit;

namespace ScaResolver.Tests.Sandboxes;

/// <summary>
/// A service asks the resolver for a scan's sandbox and package-manager containers, with the library's own
/// registrations and the docker, docker-compose and kubectl stand-ins (stubs/ContainerTools) first on PATH.
/// </summary>
[Collection("Environment")]
public class SandboxTests : IDisposable
{
    private readonly string _project = Directory.CreateTempSubdirectory("sandbox").FullName;
    private readonly string _state = Directory.CreateTempSubdirectory("container-tools").FullName;
    private readonly Dictionary<string, string?> _saved = new();
    private readonly LogRecorder _log = new();
    /// <summary>
    /// "N" formats the Guid as hex with no hyphens, and the first 12 characters become the id
    /// inside every sandbox, container and job name checked below.
    /// </summary>
    private readonly ScanArguments _arguments = new() { InternalExecutionId = Guid.NewGuid().ToString("N")[..12], TenantId = "tenant" };
    /// <summary>
    /// Assigned in Start, which each test calls before Dispose uses it.
    /// </summary>
    private IContainer _container = null!;

    public SandboxTests()
    {
        Set("PATH", StubFolders.OnPath("ContainerTools"));
        Set("CONTAINER_TOOLS_STATE", _state);
        // These values are read through LoadFromEnvironmentVariables in Start, so they must be in
        // place before the container is built.
        Set("ScaSecureSandbox", "true");
        Set("NpmImage", "node:20");
        Set("CocoaPodsImage", "cocoapods:1.16");
        File.WriteAllText(Path.Combine(_project, "package.json"), "{}");
        File.WriteAllText(Path.Combine(_project, "Podfile"), "pod 'Alamofire'\n");
    }

    private string Id => _arguments.InternalExecutionId;

    /// <summary>
    /// The static pod name is reset so it cannot carry over into the next test. Then the variables
    /// are restored, with null removing any that were unset before, and the temp folders and any
    /// scan folder left under /tmp/scans are deleted.
    /// </summary>
    public void Dispose()
    {
        _container.Dispose();
        ContainerInitializer.PackageManagersPodName = string.Empty;
        foreach (var (name, value) in _saved)
            Environment.SetEnvironmentVariable(name, value);
        Directory.Delete(_project, true);
        Directory.Delete(_state, true);
        if (Directory.Exists($"/tmp/scans/{Id}"))
            Directory.Delete($"/tmp/scans/{Id}", true);
    }

    private void Set(string name, string value)
    {
        // TryAdd keeps only the first saved value, so setting the same name again leaves the value
        // from before the test ready to be restored.
        _saved.TryAdd(name, Environment.GetEnvironmentVariable(name));
        Environment.SetEnvironmentVariable(name, value);
    }

    private async Task<ISourceResolver> Start(bool kubernetes)
    {
        // IsKubernetes chooses between the compose and job paths the two tests check. It is set
        // before configuration is loaded at the Register call below.
        Set("IsKubernetes", kubernetes.ToString());
        Set("ScanResultsApi", "http://127.0.0.1:9");
        var builder = new ContainerBuilder();
        var services = new ServiceCollection();
        services.AddLogging(b => b.AddProvider(_log));
        services.RegisterPelderaLoggerDependencies().RegisterMicroserviceCommunication();
        // Populate copies the logging and messaging registrations into the Autofac builder so the
        // library's modules can resolve them.
        builder.Populate(services);
        builder.RegisterInstance(ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>()).As<ISourceResolverConfiguration>();
        builder.RegisterModule<SourceResolverRegistrar>();
        builder.RegisterType<Mediator>().As<IMediator>();
        builder.RegisterLocalCommandLineService();
        _container = builder.Build();
        await Prepare();
        return _container.Resolve<ISourceResolver>();
    }

    // The service sets the scan up before each call; creating the sandbox clears it again.
    private async Task Prepare()
    {
        // Order matters: SetupScan comes first, and InitializeContexts returns the user and
        // project contexts that SetupScanContexts then takes in project, user order.
        var settings = _container.Resolve<IScanSettingsBuilder>();
        settings.SetupScan(_arguments);
        var (user, project) = await settings.InitializeContexts(_arguments, new PrivateDependencyInfo(), _project);
        settings.SetupScanContexts(project, user);
    }

    private JObject State() => JObject.Parse(File.ReadAllText(Path.Combine(_state, "state.json")));

    [Fact]
    public async Task DockerSandboxAndPackageManagersStartAsComposeProjectsAndRunCommandsInTheirContainers()
    {
        var resolver = await Start(kubernetes: false);

        var sandbox = await resolver.CreateSandbox(new SandboxParameters { ScanArguments = _arguments, InternalExecutionId = Id });
        await Prepare();
        var packageManagers = await resolver.CreatePackageManagersSandbox([ExecutionEnvironment.Npm7, ExecutionEnvironment.CocoaPods]);

        Assert.Equal(($"source-resolver-{Id}", $"package-managers-{Id}"), (sandbox, packageManagers));
        var containers = State()["containers"]!;
        // The sandbox container uses the compose project as its name and has an empty image. The
        // npm and CocoaPods containers take their images from NpmImage and CocoaPodsImage.
        Assert.Equal([$"{sandbox} {sandbox} ", $"{packageManagers} npm-{Id} node:20", $"{packageManagers} cocoapods-{Id} cocoapods:1.16"],
            containers.Select(c => $"{c["labels"]!["com.docker.compose.project"]} {c["name"]} {c["image"]}"));
        // The scan folders are made in the sandbox once it runs.
        Assert.Contains($"mkdir -p /tmp/scans/{Id}/code", (string)containers[0]!["execs"]![0]![2]!);

        var result = await _container.Resolve<ICommandExecutor>().ExecuteCommand(new CommandRequest(_project, "echo $GREETING from ${PWD##*/}",
            new Dictionary<string, string> { ["GREETING"] = "it's" }, ExecutionEnvironment.Npm7));
        Assert.Equal($"it's from {Path.GetFileName(_project)}", result.Output);
        // Exactly one exec on the npm container means the command ran there once.
        Assert.Single(State()["containers"]![1]!["execs"]!);
    }

    [Fact]
    public async Task KubernetesSandboxAndPackageManagersRunAsJobsWhoseEventsAreLogged()
    {
        var resolver = await Start(kubernetes: true);

        var sandbox = await resolver.CreateSandbox(new SandboxParameters { ScanArguments = _arguments, InternalExecutionId = Id });
        await Prepare();
        var packageManagers = await resolver.CreatePackageManagersSandbox([ExecutionEnvironment.Npm7, ExecutionEnvironment.GradleJdk17]);
        await resolver.LogSandboxEvents(sandbox);

        Assert.Equal(($"source-resolver-sandbox-{Id}", $"package-managers-{Id}"), (sandbox, packageManagers));
        Assert.Equal([$"{sandbox}: source-resolver", $"{packageManagers}: npm gradlejdk17"],
            State()["pods"]!.Select(p => $"{p["labels"]!["job-name"]}: {string.Join(' ', p["containers"]!)}"));
        // Finds the single entry with the events message and casts its AdditionalInfo to the
        // CommandResult that LogSandboxEvents logged. Every output line naming the sandbox job
        // shows the events were limited to that job.
        var events = (CommandResult)_log.Entries.Single(e => e.GetValueOrDefault("Message") is "Events triggered in the cluster for this resource.")["AdditionalInfo"]!;
        Assert.Contains("Started container source-resolver", events.Output);
        Assert.All(events.Output.Split('\n'), line => Assert.Contains(sandbox, line));
    }
}
