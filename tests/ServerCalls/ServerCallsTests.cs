/*
 * Builds the resolver's Autofac container as a server-side service would, with folder storage
 * under a temporary directory, and exercises results storage, command output storage, evidence
 * posting and scan-time estimates. Configuration is read from environment variables when Build
 * runs, so each test sets its variables through SetEnvironment first; Dispose puts back the values
 * seen before the test and deletes the storage folder. Build adds FolderStorageClient and then
 * each test's own registrations after the registrar's, so those later registrations win.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Elasticsearch;
using FolderStorage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Registration;
using Peldera.MicroserviceCommunication.Registration;
using Peldera.SourceResolver;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;
using Peldera.SourceResolver.Interfaces.PredictScanTime;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.Pub;
using Peldera.SourceResolver.ResultsManagement;
using Peldera.SourceResolver.ResultsManagement.Redis;
using Peldera.SourceResolver.SandboxManagement.Kubernetes;
using Peldera.SourceResolver.ScaResolver;
using Peldera.SourceResolver.ScanResults;
using ScanResultsService;
using ScaResolver.Tests.Libraries;
using Xunit;

namespace ScaResolver.Tests.ServerCalls;

/// <summary>
/// The resolver library's calls a server-side service makes: results storage, evidences, command output and
/// scan-time prediction, through the library's registrations and the storage, scan-results and Elasticsearch stand-ins.
/// </summary>
[Collection("Environment")]
public class ServerCallsTests : IDisposable
{
    private readonly string _storage = Directory.CreateTempSubdirectory("folder-storage").FullName;
    /// <summary>
    /// Holds each changed variable's value from before its first change; a saved null removes the
    /// variable again on restore.
    /// </summary>
    private readonly Dictionary<string, string?> _savedEnvironment = new();

    public ServerCallsTests() => SetEnvironment(FolderStorageClient.FolderVariable, _storage);

    public void Dispose()
    {
        foreach (var (name, value) in _savedEnvironment)
        {
            Environment.SetEnvironmentVariable(name, value);
        }

        Directory.Delete(_storage, true);
    }

    private void SetEnvironment(string name, string value)
    {
        // TryAdd keeps the first saved value, so setting one variable twice still restores what it
        // held before the test.
        _savedEnvironment.TryAdd(name, Environment.GetEnvironmentVariable(name));
        Environment.SetEnvironmentVariable(name, value);
    }

    private static IContainer Build(Action<ContainerBuilder>? register = null, Action<ILoggingBuilder>? logging = null)
    {
        var builder = new ContainerBuilder();
        var services = new ServiceCollection();
        // Without a callback no logging provider is added, so log output goes nowhere.
        services.AddLogging(loggingBuilder => logging?.Invoke(loggingBuilder));
        services.RegisterPelderaLoggerDependencies().RegisterMicroserviceCommunication();
        builder.Populate(services);
        // Reads the environment at this moment: variables set after Build do not reach the built
        // container.
        builder.RegisterInstance(ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>()).As<ISourceResolverConfiguration>();
        builder.RegisterModule<ScaResolverRegistrar>();
        builder.RegisterType<FolderStorageClient>().AsImplementedInterfaces();
        // Runs last, so a test's registration replaces the registrar's for the same service, as
        // the scan-time test does for IExtendedLogger.
        register?.Invoke(builder);
        return builder.Build();
    }

    /// <summary>
    /// Each call makes a fresh Guid, so two packages with one name still have distinct ids;
    /// children are linked by id only, with every version fixed at 1.0.0.
    /// </summary>
    private static ResolvedDependencyV1 Package(string name, bool potentialPrivate = false, params ResolvedDependencyV1[] children) => new()
    {
        Id = new ResolvedDependencyId(Guid.NewGuid(), name, "1.0.0"), PotentialPrivate = potentialPrivate, Children = children.Select(c => c.Id).ToList()
    };

    [Fact]
    public async Task SavedResultsAreStoredPublishedAndReadBack()
    {
        using var container = Build();
        var manager = container.Resolve<IResultsManager>();
        var scanId = Guid.NewGuid();
        var result = new SourceResolverResult
        {
            ScanMetadata = new ScanMetadata(),
            DependencyResolutionResults = [new DependencyResolutionResult([Package("http")]) { PackageManagerFile = "pubspec.lock", DependencyResolverStatus = DependencyResolverStatus.FullResults }]
        };

        // Nothing exists for a new scan id before SaveResults runs.
        Assert.False(await manager.CheckDependencyResolutionResults(scanId));
        await manager.SaveResults(result, scanId);

        Assert.True(await manager.CheckDependencyResolutionResults(scanId));
        var read = Assert.Single(await manager.GetDependencyResolutionResults(scanId));
        Assert.Equal(("pubspec.lock", "http"), (read.PackageManagerFile, read.Dependencies.Single().Id.Name));
        // The published status is the stored zip's link.
        var link = await container.Resolve<IRedisCachePublisher>().GetScanStatus(scanId);
        // The link is a file URI, so LocalPath gives back the zip's path under the storage folder
        // and the scan id.
        Assert.Equal(Path.Combine(_storage, scanId.ToString(), "results.zip"), new Uri(link!).LocalPath);
    }

    [Fact]
    public async Task CommandOutputIsKeptInStorageUnderTheScan()
    {
        // This variable switches command output storage on and must be set before Build reads the
        // configuration.
        SetEnvironment("EnableCommandOutputStorage", "true");
        using var container = Build();
        var scanId = Guid.NewGuid();
        // The scan id must be set before the command runs, because the kept output goes into that
        // scan's commands folder.
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments { ScanId = scanId });

        var result = await container.Resolve<ICommandExecutor>().ExecuteCommand(new CommandRequest(_storage, "echo hi", ExecutionEnvironment.Default));

        Assert.Equal("hi", result.Output);
        var kept = Assert.Single(Directory.GetFiles(Path.Combine(_storage, scanId.ToString(), "commands")));
        // The kept file records the working folder and command, then the exit code, then the
        // output.
        Assert.Equal($"{_storage}$ echo hi\nexit code 0\nhi\n", File.ReadAllText(kept));
    }

    [Fact]
    public async Task EvidencesArePostedWithPrivatePackageNamesHashedAndCopiedForADeltaScan()
    {
        using var service = new ScanResultsServiceStandIn();
        SetEnvironment(nameof(IEnvironmentConfiguration.ScanResultsApi), service.Url);
        SetEnvironment(nameof(Peldera.FeatureFlags.Entities.IFeatureFlags.ScaObfuscationEnabled), "true");
        // The scan-results service is the Kubernetes deployment's.
        SetEnvironment("IsKubernetes", "true");
        using var container = Build();
        // Flags are loaded for a tenant before storing, so the flag set through the environment
        // above applies.
        container.Resolve<IFeatureFlagsProvider>().SetFeatureFlags("tenant");
        var scanId = Guid.NewGuid();
        // The same object is both a child of left-pad and a top-level entry, so the npm manifest
        // counts 2 dependencies.
        var internalPackage = Package("@acme/internal", potentialPrivate: true);
        var result = new SourceResolverResult
        {
            AnalyzedFiles = [new FileMetadata { RelativePath = "lib/a.jar", Size = 10, Fingerprints = [new Fingerprint { Type = FingerprintType.Sha1, Value = "0a1b" }] }],
            DependencyResolutionResults =
            [
                new DependencyResolutionResult([Package("left-pad", children: internalPackage), internalPackage])
                    { PackageManagerFile = "package.json", ResolvingModuleType = ResolvingModuleType.Npm, DependencyResolverStatus = DependencyResolverStatus.FullResults },
                new DependencyResolutionResult { PackageManagerFile = "Podfile", ResolvingModuleType = ResolvingModuleType.CocoaPods, DependencyResolverStatus = DependencyResolverStatus.FailedResolution }
            ]
        };

        await container.Resolve<IScanResultsProvider>().StoreEvidencesAsync(scanId, result);

        string[] Held(Guid scan, string kind, string field) => service.Evidences(scan, kind).Select(e => e[field]!.ToString()).ToArray();
        // The failed Podfile still posts a manifest, with 0 dependencies and one FailedResolution
        // warning; the fingerprint evidence comes from the analyzed jar.
        Assert.Equal(["package.json FullResults 2", "Podfile FailedResolution 0"],
            service.Evidences(scanId, "manifests").Select(m => $"{m["manifestPath"]} {m["dependencyResolverStatus"]} {m["dependenciesCount"]}"));
        Assert.Equal(["lib/a.jar"], Held(scanId, "fingerprints", "filePath"));
        Assert.Equal(["FailedResolution"], Held(scanId, "warnings", "warningCode"));
        // The name flagged as potentially private is sent as the lowercase hex SHA-256 of its
        // UTF-8 bytes while left-pad goes as it is; the next assert shows the in-memory package
        // keeps its real name.
        Assert.Equal(["left-pad", Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("@acme/internal")))], Held(scanId, "dependencies", "name"));
        Assert.Equal("@acme/internal", internalPackage.Id.Name);

        var deltaScanId = Guid.NewGuid();
        await container.Resolve<IScanResultsProvider>().CopyScanEvidencesDeltaScanAsync(scanId, deltaScanId);
        // The delta scan receives the same dependency evidences under its own id.
        Assert.Equal(Held(scanId, "dependencies", "name"), Held(deltaScanId, "dependencies", "name"));
    }

    [Fact]
    public async Task ScanTimeIsEstimatedFromTheMetricLinesOfThePastScans()
    {
        using var elasticsearch = new ElasticsearchStandIn();
        var project = Directory.CreateTempSubdirectory("predict").FullName;
        File.WriteAllText(Path.Combine(project, "pubspec.lock"), ScaResolver.ProgramTests.PubspecLock);
        var projectId = Guid.NewGuid();
        // Both scans use the same folder holding only pubspec.lock, with no execution
        // environments; only the project id changes.
        Task Scan(IContainer container, Guid id) => container.Resolve<ISourceResolver>().ScanProjectAsync(project,
            new ScanArguments { ProjectId = id, TenantId = "5", ProjectName = "project", ShouldResolveDependenciesLocally = true }, []);

        // The first scan's lines from the JSON console formatter, shipped as they are with the deployment's environment name.
        var console = new StringWriter();
        var stdout = Console.Out;
        // Synchronized guards the writer in case log lines come from more than one thread; the
        // finally block restores the real console even if the scan throws.
        Console.SetOut(TextWriter.Synchronized(console));
        try
        {
            // With the console logger added, the first scan's metric lines go to the captured
            // writer, one JSON object per line.
            using var container = Build(logging: logging => logging.AddPelderaLogger());
            await Scan(container, projectId);
        }
        finally
        {
            Console.SetOut(stdout);
        }

        var lines = console.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => JsonNode.Parse(line)!.AsObject()).ToList();
        using (var http = new HttpClient { BaseAddress = new Uri(elasticsearch.Url) })
        {
            foreach (var line in lines)
            {
                line["environment"] = "PPE";
                (await http.PostAsJsonAsync("metrics-2026.12/_doc", line)).EnsureSuccessStatusCode();
            }
        }

        // An expected message takes the Value of the single metric line with that Name and package
        // manager, read as milliseconds and formatted with g; a Value of 1500, for example, gives
        // 0:00:01.5.
        string Estimate(string name, string? packageManager) => $"Estimated scan time: {TimeSpan.FromMilliseconds((double)lines.Single(line =>
            (string?)line["Name"] == name && (string?)line["Dimensions"]?["package_manager"] == packageManager)["Value"]!):g}";
        // The Elasticsearch settings are set only after the first scan, so only the second
        // container reads past metrics.
        SetEnvironment("ElasticHost", elasticsearch.Url);
        SetEnvironment("ElasticUsername", "elastic");
        SetEnvironment("ElasticPassword", "secret");
        var logger = new TestLogger();
        // The test logger replaces the registrar's IExtendedLogger so the estimate messages can be
        // read back.
        using (var container = Build(builder => builder.RegisterInstance(logger).As<IExtendedLogger>()))
        {
            await Scan(container, projectId);
            // Another project has no past scans: its manifest counts as long as Pub resolutions took.
            await Scan(container, Guid.NewGuid());
        }

        Directory.Delete(project, true);
        // Messages come in scan order: the known project gets a whole-scan estimate equal to its
        // earlier ScanTime, then the new project gets the earlier Pub resolver duration.
        Assert.Equal([Estimate("ScanTime", null), Estimate("DependencyResolver", "Pub")], logger.Messages.Where(m => m.StartsWith("Estimated")));
    }
}
