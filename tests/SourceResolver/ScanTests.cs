/*
 * Scans temporary project folders through ISourceResolver, resolved from a container built as the
 * program builds it, and checks manifest discovery, exclusion, test folders, saved results and
 * signature files. The constructor changes PATH before building the container; Dispose disposes
 * the container, restores PATH and deletes the folder. Scan sets local resolution and the project
 * name on whatever arguments a test passes and runs without execution environments.
 */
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
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.ScaResolver;
using Peldera.SourceResolver.ScaResolver.ManifestFiles;
using Xunit;

namespace ScaResolver.Tests.SourceResolver;

/// <summary>
/// Whole scans through ISourceResolver, from a container built as the program builds it.
/// </summary>
[Collection("Environment")]
public class ScanTests : IDisposable
{
    private readonly string _project = Directory.CreateTempSubdirectory("scan").FullName;
    /// <summary>
    /// Read when the instance is made, before the constructor replaces PATH, so Dispose can put it
    /// back.
    /// </summary>
    private readonly string? _path = Environment.GetEnvironmentVariable("PATH");
    private readonly IContainer _container;

    public ScanTests()
    {
        Environment.SetEnvironmentVariable("PATH", StubFolders.OnPath("CocoaPods"));
        var builder = new ContainerBuilder();
        var services = new ServiceCollection();
        services.AddLogging();
        services.RegisterPelderaLoggerDependencies().RegisterMicroserviceCommunication();
        builder.Populate(services);
        builder.RegisterInstance(ConfigurationProvider.LoadFromEnvironmentVariables<ISourceResolverConfiguration>()).As<ISourceResolverConfiguration>();
        builder.RegisterModule<ScaResolverRegistrar>();
        // One container per test instance, so state a scan leaves in it, such as the manifests
        // list, can be read after the scan.
        _container = builder.Build();
    }

    public void Dispose()
    {
        _container.Dispose();
        Environment.SetEnvironmentVariable("PATH", _path);
        Directory.Delete(_project, true);
    }

    private void Write(string relativePath, string content)
    {
        var path = Path.Combine(_project, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }

    private Task<SourceResolverResult> Scan(ScanArguments arguments)
    {
        // These overwrite any values the caller set, so tests cannot vary them through Scan.
        arguments.ShouldResolveDependenciesLocally = true;
        arguments.ProjectName = "project";
        return _container.Resolve<ISourceResolver>().ScanProjectAsync(_project, arguments, Array.Empty<ExecutionEnvironment>());
    }

    /// <summary>
    /// Unlike ProgramTests.PubspecLock this one adds the transitive meta package, so the resolved
    /// lock yields two dependencies.
    /// </summary>
    private const string PubspecLock = """
        packages:
          http:
            dependency: "direct main"
            description:
              name: http
              url: "https://pub.dev"
            source: hosted
            version: "1.2.1"
          meta:
            dependency: transitive
            description:
              name: meta
              url: "https://pub.dev"
            source: hosted
            version: "1.11.0"
        sdks:
          dart: ">=3.3.0 <4.0.0"
        """;

    [Fact]
    public async Task ScanResolvesEveryManifestButTheExcludedOne()
    {
        Write("pubspec.lock", PubspecLock);
        Write("ios/Podfile.lock", ScaResolver.ProgramTests.PodfileLock);
        Write("ios/Podfile", "pod 'Kingfisher'\n");
        // A second lock under vendor with another http version; the exclude pattern must keep it
        // out of both the results and the manifests list.
        Write("vendor/pubspec.lock", PubspecLock.Replace("1.2.1", "0.13.0"));
        var result = await Scan(new ScanArguments { ExcludePatterns = new ScanFilePattern("vendor/**") });

        // The lock is found as a manifest too, and left to its Podfile.
        Assert.Equal(["ios/Podfile CocoaPods FullResults", "ios/Podfile.lock CocoaPods NotFound", "pubspec.lock Pub FullResults"],
            result.DependencyResolutionResults.Select(r => $"{r.PackageManagerFile} {r.ResolvingModuleType} {r.DependencyResolverStatus}").Order());
        Assert.Equal(["http 1.2.1", "meta 1.11.0"], Packages(result, "pubspec.lock"));
        Assert.Equal(["Alamofire:Alamofire 5.8.1", "Kingfisher:Kingfisher 7.10.0"], Packages(result, "ios/Podfile"));
        // Not sorted, so the provider must return the three paths in this order.
        Assert.Equal(["ios/Podfile", "ios/Podfile.lock", "pubspec.lock"], _container.Resolve<IManifestFilesContextProvider>().GetManifests().Select(m => m.RelativePath));
    }

    /// <summary>
    /// A folder named latest contains the letters "test" yet is not a test folder. With
    /// IgnoreTestDependencies false, the test folder's http is marked as a test dependency; with it
    /// true, that manifest gets FiltersDependencies and no dependencies, hence the trailing space.
    /// </summary>
    [Theory]
    [InlineData(false, "latest/pubspec.lock FullResults http False, test/pubspec.lock FullResults http True")]
    [InlineData(true, "latest/pubspec.lock FullResults http False, test/pubspec.lock FiltersDependencies ")]
    public async Task OnlyManifestsInATestFolderAreTestManifests(bool ignoreTestDependencies, string expected)
    {
        Write("latest/pubspec.lock", ScaResolver.ProgramTests.PubspecLock);
        Write("test/pubspec.lock", ScaResolver.ProgramTests.PubspecLock);

        var result = await Scan(new ScanArguments { IgnoreTestDependencies = ignoreTestDependencies });

        Assert.Equal(expected, string.Join(", ", result.DependencyResolutionResults.OrderBy(r => r.PackageManagerFile).Select(r =>
            $"{r.PackageManagerFile} {r.DependencyResolverStatus} {string.Join(" ", r.Dependencies.Select(d => $"{d.Id.Name} {d.IsTestDependency}"))}")));
    }

    private static IEnumerable<string> Packages(SourceResolverResult result, string manifest) =>
        result.DependencyResolutionResults.Single(r => r.PackageManagerFile == manifest).Dependencies.Select(d => $"{d.Id.Name} {d.Id.Version}").Order();

    [Fact]
    public async Task ResultsSavedByAnEarlierRunAreReturnedAsTheyAre()
    {
        var saved = new SourceResolverResult
        {
            DependencyResolutionResults = [new DependencyResolutionResult { PackageManagerFile = @"app\package.json", DependencyResolverStatus = DependencyResolverStatus.FullResults }]
        };
        // Stored with a backslash path; the returned result shows it with a forward slash and is
        // the only result, so the pubspec.lock written beside it is not resolved.
        Write(".dormevia-results.json", JsonConvert.SerializeObject(saved));
        Write("pubspec.lock", PubspecLock);

        var result = await Scan(new ScanArguments());

        var only = Assert.Single(result.DependencyResolutionResults);
        Assert.Equal(("app/package.json", DependencyResolverStatus.FullResults), (only.PackageManagerFile, only.DependencyResolverStatus));
    }

    [Fact]
    public async Task SignatureFileEntriesAreAmongTheAnalyzedFiles()
    {
        // One entry with a SHA1 and an MD5 signature; only the SHA1 one comes back as a
        // fingerprint, and the file is marked IsFingerprint.
        Write(".dormevia.sig", """
            {"version": "1.0", "time": "2024-05-01T10:00:00Z", "fingerprints": [
              {"path": "lib/vendor.jar", "size": 2048, "signatures": [{"type": "SHA1", "value": "0a1b"}, {"type": "MD5", "value": "ff"}]}]}
            """);

        var result = await Scan(new ScanArguments());

        var file = Assert.Single(result.AnalyzedFiles);
        Assert.Equal(("lib/vendor.jar", 2048L, true), (file.RelativePath, file.Size, file.IsFingerprint));
        var fingerprint = Assert.Single(file.Fingerprints);
        Assert.Equal((FingerprintType.Sha1, "0a1b"), (fingerprint.Type, fingerprint.Value));
    }
}
