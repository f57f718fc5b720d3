using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Peldera.Infra;
using Peldera.Logging.Registration;
using Peldera.MicroserviceCommunication.Registration;
using Peldera.SourceResolver;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.ResultsManagement;
using Peldera.SourceResolver.ScaResolver;
using ScanServices;
using Xunit;

namespace ScaResolver.Tests.DeltaScan;

/// <summary>
/// Delta scans and hash matching against the scan-services stand-in, started here on a free local port; the
/// resolver's settings and flags are environment variables, set for these tests and restored after.
/// </summary>
[Collection("Environment")]
public sealed class DeltaScanTests : IDisposable
{
    /// <summary>
    /// This field is static, so one value serves every test of the class. projects.json lists it
    /// under the name demo, and the first offline scan must report it as its project id.
    /// </summary>
    private static readonly Guid ProjectId = Guid.NewGuid();
    private readonly string _root = Directory.CreateTempSubdirectory("delta-scan").FullName;
    private readonly Dictionary<string, string?> _saved = new();
    private readonly ScanServicesStandIn _services;

    public DeltaScanTests()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var domain = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        foreach (var (name, value) in new Dictionary<string, string>
                 {
                     ["SCA_APP_STUB_DATA"] = _root, ["SCAN_SERVICES_STUB_DATA"] = _root, ["FOLDER_STORAGE_PATH"] = Path.Combine(_root, "storage"),
                     ["IsBrimeDor"] = "true", ["BrimeDorDomain"] = domain, ["BrimeDorAuthToken"] = "token",
                     ["DeltaScanResolverApi"] = domain + "/internal/delta-scan", ["DeltaScanResolverApiResource"] = "/delta-scan",
                     ["HashMatchingApi"] = "/hash-matching", ["DeltaScanResolverClientTimeoutInSeconds"] = "10",
                     ["DeltaScanResolverClientNumberOfRetries"] = "0", ["DeltaScanTtlInDays"] = "1", ["DeltaScanEnabled"] = "true"
                 })
        {
            Set(name, value);
        }

        // StubData reads this file as a list of StubProject, and GetOrCreateProjectAsync matches
        // names exactly, so a lookup of demo returns ProjectId instead of creating a new project.
        Write("projects.json", $"[{{\"Id\":\"{ProjectId}\",\"Name\":\"demo\"}}]");
        // This is the table that ScanServicesStandIn.Match reads, mapping a fingerprint value to
        // type#-#name#-#version. Only 0a1b has an entry, and it is the signature the SBOM test
        // gives lib/vendor.jar.
        Write("fingerprints.json", "{\"0a1b\": \"maven#-#org.pel:vendor#-#1.0\"}");
        Write("project/pubspec.lock", PubspecLock("1.2.1"));
        _services = new ScanServicesStandIn();
    }

    public void Dispose()
    {
        _services.Dispose();
        // A saved null removes the variable, so variables that did not exist before the test are
        // gone again.
        foreach (var (name, value) in _saved) Environment.SetEnvironmentVariable(name, value);
        Directory.Delete(_root, true);
    }

    private void Set(string name, string value)
    {
        // TryAdd keeps the first saved value, so a variable set twice is still restored to what it
        // was before the test.
        _saved.TryAdd(name, Environment.GetEnvironmentVariable(name));
        Environment.SetEnvironmentVariable(name, value);
    }

    private void Write(string relativePath, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_root, relativePath))!);
        File.WriteAllText(Path.Combine(_root, relativePath), content);
    }

    private static string PubspecLock(string version) =>
        $"packages:\n  http:\n    dependency: \"direct main\"\n    description:\n      name: http\n      url: \"https://pub.dev\"\n    source: hosted\n    version: \"{version}\"\nsdks:\n  dart: \">=3.3.0 <4.0.0\"\n";

    private SourceResolverResult Offline()
    {
        // The child process inherits this process's environment, so it sees the variables set in
        // the constructor. Standard output is read to the end before WaitForExit so that a full
        // pipe cannot stall the child, and that output becomes the assertion message when the exit
        // code is not zero.
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = _root, RedirectStandardOutput = true };
        foreach (var argument in new[] { typeof(Program).Assembly.Location, "offline", "-s", Path.Combine(_root, "project"), "-n", "demo", "-r", Path.Combine(_root, "result.json") })
            start.ArgumentList.Add(argument);
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, output);
        return JsonConvert.DeserializeObject<SourceResolverResult>(File.ReadAllText(Path.Combine(_root, "result.json")))!;
    }

    /// <summary>
    /// Builds the resolver in this process. Its configuration is read from the environment at the
    /// time of this call, so any variable a test needs must be set before the call.
    /// </summary>
    private IContainer Resolver()
    {
        var builder = new ContainerBuilder();
        var services = new ServiceCollection();
        services.AddLogging();
        services.RegisterPelderaLoggerDependencies().RegisterMicroserviceCommunication();
        builder.Populate(services);
        builder.RegisterInstance(ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>()).As<ISourceResolverConfiguration>();
        builder.RegisterModule<ScaResolverRegistrar>();
        // This is registered after the module, so if the module registers the same interfaces,
        // this type wins, because Autofac resolves the last registration.
        builder.RegisterType<FolderStorage.FolderStorageClient>().AsImplementedInterfaces();
        return builder.Build();
    }

    private static Task<SourceResolverResult> Scan(IContainer container, string projectPath, ScanArguments arguments)
    {
        arguments.ShouldResolveDependenciesLocally = true;
        arguments.ProjectName = "demo";
        return container.Resolve<ISourceResolver>().ScanProjectAsync(projectPath, arguments, Array.Empty<ExecutionEnvironment>());
    }

    [Fact]
    public void SecondOfflineScanOfUnchangedManifestsSkipsResolutionUntilAManifestChanges()
    {
        var first = Offline();
        Assert.Equal((false, true), (first.ScanMetadata.DeltaScan, first.ScanMetadata.DeltaScanReferenceScanIdStored));
        Assert.Equal(ProjectId, first.ScanMetadata.ScanArguments.ProjectId);

        // Nothing in the project has changed, so the second run uses the first scan's id as its
        // reference and returns no dependency results of its own.
        var second = Offline();
        Assert.Equal((true, first.ScanMetadata.ScanArguments.ScanId), (second.ScanMetadata.DeltaScan, second.ScanMetadata.DeltaScanReferenceScanId));
        Assert.Empty(second.DependencyResolutionResults);

        // Only the version changes, from 1.2.1 to 1.3.0, so the third run resolves again and its
        // one dependency carries the new version.
        Write("project/pubspec.lock", PubspecLock("1.3.0"));
        var third = Offline();
        Assert.False(third.ScanMetadata.DeltaScan);
        Assert.Equal("1.3.0", Assert.Single(Assert.Single(third.DependencyResolutionResults).Dependencies).Id.Version);
    }

    [Fact]
    public async Task CloudScanReusesTheCachedReferenceWhileItsResultsAreStored()
    {
        Set("IsCloud", "true");
        using var container = Resolver();
        var project = Path.Combine(_root, "project");

        var first = await Scan(container, project, new ScanArguments { ProjectId = ProjectId, TenantId = "tenant" });
        Assert.Equal((false, true), (first.ScanMetadata.DeltaScan, first.ScanMetadata.DeltaScanReferenceScanIdStored));
        // Without the reference's results in storage the cached reference is dropped and the scan resolves.
        Assert.False((await Scan(container, project, new ScanArguments { ProjectId = ProjectId, TenantId = "tenant" })).ScanMetadata.DeltaScan);

        var reference = await Scan(container, project, new ScanArguments { ProjectId = ProjectId, TenantId = "tenant" });
        await container.Resolve<IResultsManager>().SaveResults(reference, reference.ScanMetadata.ScanArguments.ScanId);
        var second = await Scan(container, project, new ScanArguments { ProjectId = ProjectId, TenantId = "tenant" });

        Assert.Equal((true, reference.ScanMetadata.ScanArguments.ScanId), (second.ScanMetadata.DeltaScan, second.ScanMetadata.DeltaScanReferenceScanId));
        Assert.Empty(second.DependencyResolutionResults);
    }

    [Fact]
    public async Task SbomFirstScanListsThePackageTheHashServiceMatchesForABinary()
    {
        Write("binaries/.dormevia.sig", """
            {"version": "1.0", "time": "2024-05-01T10:00:00Z", "fingerprints": [
              {"path": "lib/vendor.jar", "size": 2048, "signatures": [{"type": "SHA1", "value": "0a1b"}]},
              {"path": "lib/unknown.jar", "size": 10, "signatures": [{"type": "SHA1", "value": "ffff"}]}]}
            """);
        using var container = Resolver();

        var sbom = (await Scan(container, Path.Combine(_root, "binaries"), new ScanArguments { EnableSbomFirst = true })).SbomResult!;

        var binary = Assert.Single(sbom.Components, c => c.Type == "library");
        Assert.Equal(("pkg:maven/org.pel:vendor@1.0", "lib/vendor.jar"), (binary.Purl, binary.Evidence.Identity.Single().Methods.Single().Value));
    }
}
