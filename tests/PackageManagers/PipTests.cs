/*
 * Runs python's pip through the Pip resolvers, with installs limited to wheels built in a temp
 * folder. The static constructor builds three wheels and sets PIP_NO_INDEX, PIP_FIND_LINKS and
 * PYENV_VERSION on the process. Child processes inherit these, and they stay set for everything
 * else in the process. Resolve sets scan arguments and a project context over the per-test project
 * folder and a new temp folder, then calls the named resolver with PipResolveOptions. The analyzer
 * test sets only scan arguments.
 */
using System.IO.Compression;
using Autofac;
using Peldera.CommandLineExecution.Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Peldera.SourceResolver.Pip;
using ScaResolver.Tests.Libraries;
using Xunit;

namespace ScaResolver.Tests.PackageManagers;

/// <summary>
/// Runs the real python, venv and pip. The venv is made from the system python (pyenv's "system"), whose Debian
/// pipdeptree it sees; pip installs only from a local folder of wheels built here.
/// </summary>
public class PipTests
{
    private readonly string _project = Directory.CreateTempSubdirectory("pip-project").FullName;

    static PipTests()
    {
        var wheels = Directory.CreateTempSubdirectory("pip-wheels").FullName;
        // pelalpha requires pelgamma>=2, so pelgamma 2.1 becomes its transitive child. Pel_Beta
        // mixes case and uses an underscore so that name normalisation shows in the results.
        Wheel(wheels, "pelalpha", "1.0", "pelgamma>=2");
        Wheel(wheels, "Pel_Beta", "2.0");
        Wheel(wheels, "pelgamma", "2.1");
        // PIP_NO_INDEX stops pip from querying any package index, and PIP_FIND_LINKS points it at
        // the wheels folder instead.
        Environment.SetEnvironmentVariable("PIP_NO_INDEX", "1");
        Environment.SetEnvironmentVariable("PIP_FIND_LINKS", wheels);
        Environment.SetEnvironmentVariable("PYENV_VERSION", "system");
    }

    [Fact]
    public async Task RequirementsFileListsItsPackagesAndWhatTheyRequire()
    {
        // The second line carries an inline comment and no version, so the parser must strip the
        // comment and accept an unpinned name.
        File.WriteAllText(Path.Combine(_project, "requirements.txt"), "pelalpha==1.0\nPel_Beta  # the second\n");

        var result = await Resolve("PipRequirementsDependencyResolver", "requirements.txt");

        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        var byName = result.Dependencies.ToDictionary(d => d.Id.Name);
        // Names come back normalised, so Pel_Beta is listed as "pel-beta". Sorting makes the
        // comparison independent of result order. Only pelgamma is not direct.
        Assert.Equal(["pel-beta 2.0 True", "pelalpha 1.0 True", "pelgamma 2.1 False"],
            byName.Values.Select(d => $"{d.Id.Name} {d.Id.Version} {d.IsDirect}").Order());
        Assert.Equal(byName["pelgamma"].Id, Assert.Single(byName["pelalpha"].Children));
    }

    [Fact]
    public async Task SetupPyListsItsInstallRequires()
    {
        File.WriteAllText(Path.Combine(_project, "setup.py"),
            "from setuptools import setup\nsetup(name='pelproject', version='0.1', install_requires=['pelalpha', 'pel-beta>=1'])\n");

        var result = await Resolve("PipSetupToolsDependencyResolver", "setup.py");

        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
        Assert.Equal(["pel-beta", "pelalpha", "pelgamma"], result.Dependencies.Select(d => d.Id.Name).Order());
        // pelgamma is pulled in only by pelalpha, so it must not show up as a direct dependency.
        Assert.DoesNotContain(result.Dependencies, d => d.IsDirect && d.Id.Name == "pelgamma");
    }

    [Fact]
    public async Task FailedInstallReportsPipsError()
    {
        // There is no pelmissing wheel, so pip's own error text must reach the result message and
        // no dependencies are kept.
        File.WriteAllText(Path.Combine(_project, "requirements.txt"), "pelalpha\npelmissing\n");

        var result = await Resolve("PipRequirementsDependencyResolver", "requirements.txt");

        Assert.Equal(DependencyResolverStatus.FailedResolution, result.DependencyResolverStatus);
        Assert.Contains("No matching distribution found for pelmissing", result.Message);
        Assert.Empty(result.Dependencies);
    }

    [Fact]
    public async Task RequirementsFilesThatReferenceEachOtherAreEachListedOnce()
    {
        // Each file includes the other with -r. WaitAsync turns a never-ending analysis into a
        // TimeoutException after one minute instead of a hung test.
        File.WriteAllText(Path.Combine(_project, "requirements.txt"), "-r requirements-dev.txt\npelalpha\n");
        File.WriteAllText(Path.Combine(_project, "requirements-dev.txt"), "-r requirements.txt\n");
        var container = CreateContainer();
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments());
        var configuration = await container.Resolve<IResolveOptionsAnalyzer>()
            .GenerateResolveOptions(["requirements.txt", "requirements-dev.txt"], _project).WaitAsync(TimeSpan.FromMinutes(1));

        // Each file stays its own key, listed once, even though each also appears inside the
        // other.
        Assert.Equal(["requirements-dev.txt", "requirements.txt"], configuration.FileResolveConfigurations.Keys.Order());
    }

    private async Task<DependencyResolutionResult> Resolve(string resolverName, string manifest)
    {
        var container = CreateContainer();
        var scanArguments = new ScanArguments();
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(scanArguments);
        // Every call gets its own temp folder, and the context shares the same ScanArguments
        // instance that was just set.
        container.Resolve<IProjectContextProvider>().SetProjectContext(new ProjectContext(_project,
            Directory.CreateTempSubdirectory("pip-temp").FullName, scanArguments, new PrivateDependencyInfo()));

        var resolver = container.ResolveNamed<IDependencyResolver>(resolverName);
        return Assert.Single(await resolver.ResolveDependencies(_project, manifest, new PipResolveOptions(resolverName)));
    }

    /// <summary>
    /// Unlike the other test classes, this container leaves scan arguments unset, so each caller
    /// must set them before resolving.
    /// </summary>
    private static IContainer CreateContainer()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<PipRegistrarModule>();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterLocalCommandLineService();
        builder.RegisterType<LocalCommandExecutor>().As<ICommandExecutor>();
        builder.RegisterInstance(new TestLogger()).As<IExtendedLogger>();
        builder.Register(_ => CancellationToken.None);
        builder.RegisterType<NoStoreScanFiles>().As<IStoreScanFiles>();
        return builder.Build();
    }

    /// <summary>
    /// Builds a minimal pure-python wheel: a zip named
    /// &lt;name&gt;-&lt;version&gt;-py3-none-any.whl holding an empty package module and a
    /// .dist-info folder with METADATA, WHEEL and RECORD. Each requires string becomes a
    /// Requires-Dist line. For example, ("pelalpha", "1.0", "pelgamma&gt;=2") gives
    /// pelalpha-1.0-py3-none-any.whl whose METADATA declares "Requires-Dist: pelgamma&gt;=2".
    /// RECORD lists every file with empty hash and size fields.
    /// </summary>
    internal static void Wheel(string folder, string name, string version, params string[] requires)
    {
        var distInfo = $"{name}-{version}.dist-info";
        using var zip = ZipFile.Open(Path.Combine(folder, $"{name}-{version}-py3-none-any.whl"), ZipArchiveMode.Create);
        void Write(string path, string text)
        {
            // The writer is disposed before the next CreateEntry because a zip in Create mode
            // allows only one open entry at a time.
            using var writer = new StreamWriter(zip.CreateEntry(path).Open());
            writer.Write(text);
        }

        Write($"{name}/__init__.py", string.Empty);
        Write($"{distInfo}/METADATA", $"Metadata-Version: 2.1\nName: {name}\nVersion: {version}\n"
                                      + string.Concat(requires.Select(r => $"Requires-Dist: {r}\n")));
        Write($"{distInfo}/WHEEL", "Wheel-Version: 1.0\nRoot-Is-Purelib: true\nTag: py3-none-any\n");
        Write($"{distInfo}/RECORD", $"{name}/__init__.py,,\n{distInfo}/METADATA,,\n{distInfo}/WHEEL,,\n{distInfo}/RECORD,,\n");
    }
}
