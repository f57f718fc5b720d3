/*
 * Runs npm for real through the Npm resolver. CreateContainer wires the Npm module with local
 * command execution, and its only scan-argument choice here is whether partial results are
 * allowed. Resolve writes package.json into a fresh temp folder and calls the resolver named
 * "NpmDependencyResolver" directly, without the options analyzer, expecting exactly one result.
 * One test runs only the analyzer to check workspace handling, and one hands the resolver a lock
 * file.
 */
using Autofac;
using Peldera.CommandLineExecution.Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Npm;
using Peldera.SourceResolver.Npm.Services;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using ScaResolver.Tests.Libraries;
using Xunit;

namespace ScaResolver.Tests.PackageManagers;

public class NpmTests
{
    /// <summary>
    /// partialResults becomes ShouldResolvePartialResults. It has to be set on the built container
    /// before any resolver runs.
    /// </summary>
    private static IContainer CreateContainer(bool partialResults = false)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<NpmRegistrarModule>();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterType<LocalCommandExecutor>().As<ICommandExecutor>();
        builder.RegisterLocalCommandLineService();
        builder.RegisterInstance(new TestLogger()).As<IExtendedLogger>();
        builder.RegisterType<NoStoreScanFiles>().As<IStoreScanFiles>();
        var container = builder.Build();
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments { ShouldResolvePartialResults = partialResults });
        return container;
    }

    private static async Task<DependencyResolutionResult> Resolve(string packageJson, bool partialResults = false)
    {
        var directory = Directory.CreateTempSubdirectory("npm-").FullName;
        File.WriteAllText(Path.Combine(directory, "package.json"), packageJson);
        var resolver = CreateContainer(partialResults).ResolveNamed<IDependencyResolver>("NpmDependencyResolver");
        var options = new NpmResolveOptions(false, false, false, directory, false, true);
        return Assert.Single(await resolver.ResolveDependencies(directory, "package.json", options));
    }

    [Fact]
    public async Task PackageJsonResolvesThroughNpmIntoDirectAndTransitiveDependencies()
    {
        // The expected versions are what npm installs for these pinned packages, so this test
        // needs npm to reach a registry.
        var result = await Resolve("""{"name":"r5","version":"1.0.0","dependencies":{"is-odd":"3.0.1"},"devDependencies":{"is-even":"1.0.0"}}""");

        Assert.Equal((DependencyResolverStatus.FullResults, ResolvingModuleType.Npm, "package.json"),
            (result.DependencyResolverStatus, result.ResolvingModuleType, result.PackageManagerFile));
        var isOdd = Assert.Single(result.Dependencies, d => d.Id.Name == "is-odd" && d.IsDirect);
        Assert.Equal(("3.0.1", true, false), (isOdd.Id.Version, isOdd.IsDirect, isOdd.IsDevelopment));
        // is-number can also be reached through the dev dependency, as the exclusion below shows,
        // so the filter picks its production entry: the one pulled in by is-odd.
        var isNumber = Assert.Single(result.Dependencies, d => d.Id.Name == "is-number" && !d.IsDevelopment);
        Assert.Equal(("6.0.0", false), (isNumber.Id.Version, isNumber.IsDirect));
        Assert.Equal(isNumber.Id, Assert.Single(isOdd.Children));
        // A dev dependency passes its flag on to what it pulls in.
        Assert.True(Assert.Single(result.Dependencies, d => d.Id.Name == "is-even").IsDevelopment);
        // Every other transitive package comes only through is-even, so each must be marked
        // development.
        Assert.All(result.Dependencies.Where(d => !d.IsDirect && d.Id.Name != "is-number"), d => Assert.True(d.IsDevelopment));
    }

    [Fact]
    public async Task InvalidManifestFailsResolutionWithNpmsReason()
    {
        // Invalid JSON makes npm fail. Only the start of the message is checked, because npm's own
        // reason follows it.
        var result = await Resolve("{ not json");

        Assert.Equal(DependencyResolverStatus.FailedResolution, result.DependencyResolverStatus);
        Assert.Contains("Failed to install npm dependencies", result.Message);
        Assert.Empty(result.Dependencies);
    }

    [Fact]
    public async Task UnresolvablePackageFallsBackToDeclaredDependenciesWhenPartialResultsAreOn()
    {
        // The scoped package name does not exist. With partial results on, the status is
        // PartialSuccess and the result is just the declared dependency, its range "^1.0.0" kept
        // as written and marked direct.
        var result = await Resolve("""{"name":"p","dependencies":{"@peldera-sca-test/no-such-package":"^1.0.0"}}""", partialResults: true);

        Assert.Equal(DependencyResolverStatus.PartialSuccess, result.DependencyResolverStatus);
        var declared = Assert.Single(result.Dependencies);
        Assert.Equal(("@peldera-sca-test/no-such-package", "^1.0.0", true), (declared.Id.Name, declared.Id.Version, declared.IsDirect));
    }

    [Fact]
    public async Task WorkspaceRootLeavesOutItsChildrenButNotASiblingWhoseNameBeginsLikeIts()
    {
        var directory = Directory.CreateTempSubdirectory("npm-").FullName;
        foreach (var (path, content) in new[] { ("app/package.json", """{"name":"root","private":true,"workspaces":["packages/*"]}"""),
                     ("app/yarn.lock", ""), ("app/packages/a/package.json", """{"name":"a"}"""), ("app2/package.json", """{"name":"app2"}""") })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(directory, path))!);
            File.WriteAllText(Path.Combine(directory, path), content);
        }

        var configuration = await CreateContainer().Resolve<IResolveOptionsAnalyzer>()
            .GenerateResolveOptions(["app/package.json", "app/packages/a/package.json", "app2/package.json"], directory);

        // Only the member is ignored. A plain string-prefix test on "app" would have dropped app2
        // as well.
        Assert.Equal(["app/packages/a/package.json"], configuration.IgnoreFiles);
        Assert.Equal(["app/package.json", "app2/package.json"], configuration.FileResolveConfigurations.Keys.Order());
    }

    [Fact]
    public async Task LockFileIsLeftToItsManifest()
    {
        // A lock file passed as the manifest resolves to NotFound rather than being resolved on
        // its own.
        var result = await CreateContainer().ResolveNamed<IDependencyResolver>("NpmDependencyResolver")
            .ResolveDependencies(Path.GetTempPath(), "package-lock.json", new ResolveOptions(DependencyType.Manifest, "NpmDependencyResolver"));
        Assert.Equal(DependencyResolverStatus.NotFound, Assert.Single(result).DependencyResolverStatus);
    }
}
