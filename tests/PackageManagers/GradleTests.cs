/*
 * Runs Gradle end to end on throwaway builds and checks the resolved dependency tree. The static
 * constructor writes poms once into a shared repository folder. Each test writes its build files
 * into its own project folder, with every REPO placeholder replaced by that repository's path.
 * Resolve then builds an Autofac container, asks the options analyzer for exactly one manifest and
 * runs the resolver named in its options. The last tests skip the container and feed a fixed
 * dependency report through the Gradle row parser and the text-tree resolver, so the parsing rules
 * can be checked without running Gradle.
 */
using System.IO.Abstractions;
using Autofac;
using Peldera.CommandLineExecution.Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Gradle;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using ScaResolver.Tests.Libraries;
using Xunit;

namespace ScaResolver.Tests.PackageManagers;

/// <summary>
/// Runs the real gradle on builds whose dependencies come from a local Maven-layout folder of poms.
/// </summary>
public class GradleTests
{
    /// <summary>
    /// Static, so the poms written once by the static constructor serve every test. The project
    /// folder below is an instance field, and xUnit builds a new instance for each test, so each
    /// test gets a fresh build folder.
    /// </summary>
    private static readonly string Repository = Directory.CreateTempSubdirectory("gradle-repo").FullName;
    private readonly string _project = Directory.CreateTempSubdirectory("gradle-project").FullName;

    static GradleTests()
    {
        // alpha depends on beta 2.0, which gives the tests a transitive child to check. gamma and
        // delta have no dependencies. No pom exists for "missing", so any module that asks for it
        // cannot resolve.
        Pom("alpha", "1.0", "beta:2.0");
        Pom("beta", "2.0");
        Pom("gamma", "3.0");
        Pom("delta", "1.0");
    }

    /// <summary>
    /// Writes
    /// &lt;Repository&gt;/org/pel/&lt;artifact&gt;/&lt;version&gt;/&lt;artifact&gt;-&lt;version&gt;.pom,
    /// the Maven layout Gradle searches for group org.pel. Each dependency is given as
    /// "name:version" and split on ':'. For example, "beta:2.0" becomes artifactId beta and version
    /// 2.0, and the groupId is always org.pel. A string without a ':' throws at d[1].
    /// </summary>
    private static void Pom(string artifact, string version, params string[] dependencies)
    {
        var directory = Directory.CreateDirectory(Path.Combine(Repository, "org", "pel", artifact, version)).FullName;
        var dependencyXml = string.Concat(dependencies.Select(d => d.Split(':')).Select(d =>
            $"<dependency><groupId>org.pel</groupId><artifactId>{d[0]}</artifactId><version>{d[1]}</version></dependency>"));
        File.WriteAllText(Path.Combine(directory, $"{artifact}-{version}.pom"),
            $"<project><modelVersion>4.0.0</modelVersion><groupId>org.pel</groupId><artifactId>{artifact}</artifactId>" +
            $"<version>{version}</version><packaging>pom</packaging><dependencies>{dependencyXml}</dependencies></project>");
    }

    /// <summary>
    /// Creates any missing parent folders and swaps every "REPO" for the repository path, so build
    /// scripts can point their maven url at the local poms.
    /// </summary>
    private void Write(string relativePath, string content)
    {
        var path = Path.Combine(_project, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content.Replace("REPO", Repository));
    }

    /// <summary>
    /// Wires the Gradle, domain and infrastructure modules with local command execution, a test
    /// logger, no scan-file storage and CancellationToken.None.
    /// </summary>
    private static IContainer CreateContainer()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<GradleRegistrarModule>();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterType<LocalCommandExecutor>().As<ICommandExecutor>();
        builder.RegisterLocalCommandLineService();
        builder.RegisterInstance(new TestLogger()).As<IExtendedLogger>();
        builder.Register(_ => CancellationToken.None);
        builder.RegisterType<NoStoreScanFiles>().As<IStoreScanFiles>();
        var container = builder.Build();
        // Scan arguments can only be set once the container is built, and they must be set before
        // the analyzer runs. Ignoring "docs" here is what keeps the docs module out of the
        // multi-module test.
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments { GradleModulesToIgnore = ["docs"] });
        return container;
    }

    /// <summary>
    /// The paths are relative to the project folder. Both Assert.Single calls fail unless the
    /// analyzer folds all the given files into one manifest and the resolver returns one result for
    /// it. The resolver is looked up by the name the analyzer put in the options.
    /// </summary>
    private async Task<DependencyResolutionResult> Resolve(params string[] relativeFilePaths)
    {
        var container = CreateContainer();
        var configuration = await container.Resolve<IResolveOptionsAnalyzer>().GenerateResolveOptions(relativeFilePaths, _project);
        var (manifest, options) = Assert.Single(configuration.FileResolveConfigurations);
        var resolver = container.ResolveNamed<IDependencyResolver>(options.DependencyResolver);
        return Assert.Single(await resolver.ResolveDependencies(_project, manifest, options));
    }

    [Fact]
    public async Task MultiModuleBuildResolvesEveryModuleThroughGradle()
    {
        // The settings file includes app, lib and docs. docs is dropped only because of the scan
        // argument set in CreateContainer.
        Write("settings.gradle", "include ':app', ':lib'\ninclude 'docs'");
        Write("build.gradle", "allprojects { repositories { maven { url 'REPO' } } }");
        Write("app/build.gradle", "apply plugin: 'java'\ndependencies {\n implementation 'org.pel:alpha:1.0'\n testImplementation 'org.pel:gamma:3.0'\n}");
        Write("lib/build.gradle", "apply plugin: 'java'\ndependencies { implementation 'org.pel:delta:1.0' }");
        // An ignored module is neither reported (its dependency would fail) nor a build of its own.
        Write("docs/build.gradle", "apply plugin: 'java'\ndependencies { implementation 'org.pel:missing:1.0' }");

        // All five files are passed in, yet the single result is reported against the root
        // build.gradle.
        var result = await Resolve("settings.gradle", "build.gradle", "app/build.gradle", "lib/build.gradle", "docs/build.gradle");

        Assert.Equal((DependencyResolverStatus.FullResults, ResolvingModuleType.Gradle, "build.gradle"),
            (result.DependencyResolverStatus, result.ResolvingModuleType, result.PackageManagerFile));
        // The !IsDevelopment filter picks the production entry for alpha. Assert.Single fails if
        // there are two such entries.
        var alpha = Assert.Single(result.Dependencies, d => d.Id.Name == "org.pel:alpha" && !d.IsDevelopment);
        Assert.Equal(("1.0", true), (alpha.Id.Version, alpha.IsDirect));
        var beta = Assert.Single(result.Dependencies, d => d.Id.Name == "org.pel:beta" && !d.IsDevelopment);
        Assert.Equal(("2.0", false), (beta.Id.Version, beta.IsDirect));
        // beta comes from alpha's pom and is alpha's only child.
        Assert.Equal(beta.Id, Assert.Single(alpha.Children));
        var gamma = Assert.Single(result.Dependencies, d => d.Id.Name == "org.pel:gamma");
        // gamma is declared with testImplementation, so it is both direct and development.
        Assert.Equal((true, true), (gamma.IsDirect, gamma.IsDevelopment));
        // delta is declared in lib, so the two modules' dependencies end up in one result.
        Assert.Contains(result.Dependencies, d => d.Id.Name == "org.pel:delta" && d.IsDirect && !d.IsDevelopment);
    }

    [Fact]
    public async Task BuildThatCannotRunResolvesThroughTheFallbackProjectLeavingTheBuildUntouched()
    {
        // The local repository has no pom for the plugin on the buildscript classpath, so this
        // build cannot configure as written. The test still expects full results, with the
        // androidTestImplementation dependency counted as development.
        const string build = """
            buildscript { repositories { maven { url 'REPO' } }
                dependencies { classpath 'com.android.tools.build:gradle:99.0' } }
            apply plugin: 'com.android.application'
            android { compileSdkVersion 30 }
            repositories { maven { url 'REPO' } }
            dependencies {
                implementation 'org.pel:alpha:1.0'
                androidTestImplementation 'org.pel:gamma:3.0'
            }
            """;
        Write("build.gradle", build);

        var result = await Resolve("build.gradle");

        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        Assert.Contains(result.Dependencies, d => d.Id.Name == "org.pel:alpha" && d.IsDirect && !d.IsDevelopment);
        Assert.Contains(result.Dependencies, d => d.Id.Name == "org.pel:beta" && !d.IsDirect);
        Assert.Contains(result.Dependencies, d => d.Id.Name == "org.pel:gamma" && d.IsDevelopment);
        // The file on disk must still match what Write produced, so resolution may not rewrite the
        // user's build.
        Assert.Equal(build.Replace("REPO", Repository), File.ReadAllText(Path.Combine(_project, "build.gradle")));
    }

    [Fact]
    public async Task BuildThatNeverRunsFailsResolution()
    {
        // undefinedVersion is never defined, so the Groovy string cannot be evaluated and the
        // script fails. The test expects FailedResolution with an empty dependency list.
        Write("build.gradle", "apply plugin: 'java'\ndependencies { implementation \"org.pel:alpha:${undefinedVersion}\" }");

        var result = await Resolve("build.gradle");

        Assert.Equal(DependencyResolverStatus.FailedResolution, result.DependencyResolverStatus);
        Assert.Equal("Gradle could not report the dependencies", result.Message);
        Assert.Empty(result.Dependencies);
    }

    /// <summary>
    /// A sample of Gradle dependency-report output. It has one of each case the parser must handle:
    /// a conflict resolved upward (1.5 -&gt; 2.0), a repeated subtree (*), a constraint (c), a
    /// project row, a FAILED row and a test configuration.
    /// </summary>
    private const string Report = """
        > Task :dependencies

        compileClasspath - Compile classpath for source set 'main'.
        +--- org.pel:alpha:1.0
        |    \--- org.pel:beta:1.5 -> 2.0
        +--- org.pel:epsilon:1.0
        |    \--- org.pel:beta:2.0 (*)
        +--- org.pel:zeta:2.0 (c)
        +--- project :lib
        |    \--- org.pel:delta:1.0
        \--- org.pel:missing:9.9 FAILED

        testRuntimeClasspath - Runtime classpath of source set 'test'.
        \--- org.pel:gamma:3.0

        (c) - dependency constraint
        (*) - dependencies omitted (listed previously)
        """;

    /// <summary>
    /// Parses Report, keeping only the configurations named in includedScopes when given. It feeds
    /// the rows to the text-tree resolver over a fresh service and returns the parser's partial
    /// flag along with the finished result.
    /// </summary>
    private static (bool IsPartial, DependencyResolutionResult Result) Parse(ICollection<string>? includedScopes = null)
    {
        var rows = new GradleTextTreeRow().Parse(Report, includedScopes: includedScopes);
        var service = new DependencyResolutionService(new DependencyNodeManager());
        TextTreeDependencyResolver<IGradleTextTreeRow>.ResolveTreeDependencies(rows.Dependencies, service);
        return (rows.IsPartialResult, service.EndDependencyResolution());
    }

    [Fact]
    public void ReportParsesIntoATreeSkippingConstraintsProjectsAndFailedRows()
    {
        var (isPartial, result) = Parse();

        Assert.True(isPartial);
        var beta = Assert.Single(result.Dependencies, d => d.Id.Name == "org.pel:beta");
        // beta takes the resolved 2.0 from "1.5 -> 2.0". Although it appears twice in the report,
        // it yields a single, non-direct entry.
        Assert.Equal(("2.0", false), (beta.Id.Version, beta.IsDirect));
        // The (*) row under epsilon still links to the one beta node, so alpha and epsilon share
        // it as their only child.
        Assert.All(result.Dependencies.Where(d => d.Id.Name is "org.pel:alpha" or "org.pel:epsilon"),
            d => Assert.Equal(beta.Id, Assert.Single(d.Children)));
        // The project row is dropped and what it pulls in becomes direct.
        Assert.True(Assert.Single(result.Dependencies, d => d.Id.Name == "org.pel:delta").IsDirect);
        Assert.True(Assert.Single(result.Dependencies, d => d.Id.Name == "org.pel:gamma").IsDevelopment);
        Assert.DoesNotContain(result.Dependencies, d => d.Id.Name is "org.pel:zeta" or "org.pel:missing" || d.Id.Name.StartsWith("project"));
        // Five entries remain: alpha, beta, epsilon, delta and gamma. zeta (constraint), missing
        // (FAILED) and the project row are gone.
        Assert.Equal(5, result.Dependencies.Count);

        // Limiting parsing to compileClasspath drops the testRuntimeClasspath section, and gamma
        // with it.
        Assert.DoesNotContain(Parse(["compileClasspath"]).Result.Dependencies, d => d.Id.Name == "org.pel:gamma");
    }
}
