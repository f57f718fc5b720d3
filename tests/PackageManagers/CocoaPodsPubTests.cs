using Autofac;
using Peldera.CommandLineExecution.Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CocoaPods;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.Pub;
using ScaResolver.Tests.Libraries;
using Xunit;

namespace ScaResolver.Tests.PackageManagers;

/// <summary>
/// Changes PATH for the process, so it shares the non-parallel environment collection.
/// </summary>
[Collection("Environment")]
public class CocoaPodsPubTests
{
    /// <summary>
    /// Builds one resolver module with the shared domain and infrastructure. Scan arguments must be
    /// set before anything is resolved; defaults are used here.
    /// </summary>
    private static IContainer CreateContainer(Autofac.Core.IModule packageManagerModule)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule(packageManagerModule);
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterType<LocalCommandExecutor>().As<ICommandExecutor>();
        builder.RegisterLocalCommandLineService();
        builder.RegisterInstance(new TestLogger()).As<IExtendedLogger>();
        var container = builder.Build();
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments());
        return container;
    }

    private static string Project(string file, string content)
    {
        // Each call gets its own temp directory, so tests never see each other's files.
        var directory = Directory.CreateTempSubdirectory("pm-").FullName;
        File.WriteAllText(Path.Combine(directory, file), content);
        return directory;
    }

    /// <summary>
    /// Firebase/Core and Firebase/CoreOnly are subspecs of one pod, and the entries under
    /// DEPENDENCIES are the direct ones. The "~&gt;" and "=" constraints are not versions; only the
    /// versions in brackets are.
    /// </summary>
    private const string PodfileLock = """
        PODS:
          - Alamofire (5.8.1)
          - Firebase/Core (10.18.0):
            - Firebase/CoreOnly
            - FirebaseAnalytics (~> 10.18.0)
          - Firebase/CoreOnly (10.18.0):
            - FirebaseCore (= 10.18.0)
          - FirebaseAnalytics (10.18.0)
          - FirebaseCore (10.18.0)

        DEPENDENCIES:
          - Alamofire (~> 5.8)
          - Firebase/Core

        SPEC REPOS:
          trunk:
            - Alamofire

        COCOAPODS: 1.16.2
        """;

    [Fact]
    public async Task PodfileLockListsPodsSubspecsAndTheirChildren()
    {
        var directory = Project("Podfile.lock", PodfileLock);
        File.WriteAllText(Path.Combine(directory, "Podfile"), "pod 'Alamofire'\npod 'Firebase/Core'\n");
        // pod can't be had here, and the resolver checks for it before every Podfile: its stand-in answers the version.
        var path = Environment.GetEnvironmentVariable("PATH");
        // PATH now holds only the stub folder, so the real pod tool is never run.
        Environment.SetEnvironmentVariable("PATH", StubFolders.OnPath("CocoaPods"));
        try
        {
            var container = CreateContainer(new CocoaPodsRegistrarModule());
            // Both the Podfile and its lock are given; the lock is what gets read.
            var options = new CocoaPodsResolveOptions(Path.Combine(directory, "Podfile"), Path.Combine(directory, "Podfile.lock"));
            var result = Assert.Single(await container.ResolveNamed<IDependencyResolver>("CocoaPodsDependencyResolver")
                .ResolveDependencies(directory, "Podfile", options));

            Assert.Equal((DependencyResolverStatus.FullResults, ResolvingModuleType.CocoaPods), (result.DependencyResolverStatus, result.ResolvingModuleType));
            var byName = result.Dependencies.ToDictionary(d => d.Id.Name);
            // Names are pod:subspec, with the pod name repeated when there is no subspec, e.g.
            // "Firebase/Core" gives "Firebase:Core" and "Alamofire" gives "Alamofire:Alamofire".
            Assert.Equal(["Alamofire:Alamofire", "Firebase:Core", "Firebase:CoreOnly", "FirebaseAnalytics:FirebaseAnalytics", "FirebaseCore:FirebaseCore"], byName.Keys.Order());
            Assert.Equal(["Alamofire:Alamofire", "Firebase:Core"], byName.Values.Where(d => d.IsDirect).Select(d => d.Id.Name).Order());
            // The version comes from the PODS entry, not from a "~> 10.18.0" constraint.
            Assert.Equal("10.18.0", byName["Firebase:Core"].Id.Version);
            // Child ids carry the resolved version of the child's own PODS entry.
            Assert.Equal([byName["Firebase:CoreOnly"].Id, byName["FirebaseAnalytics:FirebaseAnalytics"].Id], byName["Firebase:Core"].Children.OrderBy(c => c.Name));
            Assert.Equal(byName["FirebaseCore:FirebaseCore"].Id, Assert.Single(byName["Firebase:CoreOnly"].Children));
        }
        finally
        {
            // PATH is restored even when an assertion fails, because other tests in the process
            // use it.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public async Task PodfileWithoutLockAndWithoutPodFailsThePrerequisiteCheck()
    {
        // There is no Podfile.lock and PATH is unchanged, so resolution depends on pod being
        // present.
        var directory = Project("Podfile", "pod 'Alamofire'\n");
        var resolver = CreateContainer(new CocoaPodsRegistrarModule()).ResolveNamed<IDependencyResolver>("CocoaPodsDependencyResolver");

        var error = await Assert.ThrowsAsync<PrerequisiteException>(() =>
            resolver.ResolveDependencies(directory, "Podfile", new CocoaPodsResolveOptions(Path.Combine(directory, "Podfile"), string.Empty)));

        // The status travels on the exception, so callers can report RequirementsNotMet without a
        // result.
        Assert.Equal(("CocoaPods is not available", DependencyResolverStatus.RequirementsNotMet), (error.Message, error.Status));
    }

    [Fact]
    public async Task PubspecLockListsEveryPackageWithSdkVersionsFromTheSdksSection()
    {
        // The sdk packages list version 0.0.0, which must not be reported.
        var directory = Project("pubspec.lock", """
            packages:
              http:
                dependency: "direct main"
                description:
                  name: http
                  url: "https://pub.dev"
                source: hosted
                version: "1.2.1"
              lints:
                dependency: "direct dev"
                description:
                  name: lints
                  url: "https://pub.dev"
                source: hosted
                version: "3.0.0"
              flutter:
                dependency: "direct main"
                description: flutter
                source: sdk
                version: "0.0.0"
              sky_engine:
                dependency: transitive
                description: flutter
                source: sdk
                version: "0.0.0"
            sdks:
              dart: ">=3.3.0 <4.0.0"
              flutter: ">=3.19.0"
            """);
        var resolver = CreateContainer(new PubRegistrarModule()).ResolveNamed<IDependencyResolver>("PubDependencyResolver");

        var result = Assert.Single(await resolver.ResolveDependencies(directory, "pubspec.lock", new PubResolveOptions()));

        Assert.Equal((DependencyResolverStatus.FullResults, ResolvingModuleType.Pub), (result.DependencyResolverStatus, result.ResolvingModuleType));
        // Packages from source sdk take the lower bound of sdks.flutter: ">=3.19.0" gives 3.19.0
        // for flutter and sky_engine. The dart bound is not used for them.
        Assert.Equal(["flutter 3.19.0", "http 1.2.1", "lints 3.0.0", "sky_engine 3.19.0"], result.Dependencies.Select(d => $"{d.Id.Name} {d.Id.Version}").Order());
        // pubspec.lock is read as a flat list: every package is direct and none is dev.
        Assert.All(result.Dependencies, d => Assert.True(d.IsDirect && !d.IsDevelopment));
    }
}
