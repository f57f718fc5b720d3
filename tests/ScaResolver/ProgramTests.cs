/*
 * Runs the built program's verbs in child processes from a temporary root holding a project
 * folder, and checks exit codes, console text and the files each run writes. Run starts dotnet on
 * the program's assembly with PATH set to the folder StubFolders gives for CocoaPods, plus any
 * per-test variables; Offline adds the offline verb, a relative project path and a result file
 * under the root. The lock file constants are internal so the other test classes scan the same
 * dependencies.
 */
using System.Diagnostics;
using System.Text.Json;
using Newtonsoft.Json;
using Peldera.SourceResolver;
using ScaResolver.Tests.PackageManagers;
using Xunit;

namespace ScaResolver.Tests.ScaResolver;

/// <summary>
/// Runs the built program as its users do (`dotnet ScaResolver.dll offline ...`): Program.Main ends failing runs
/// with Environment.Exit, which would end the test host too.
/// </summary>
[Collection("Environment")]
public class ProgramTests : IDisposable
{
    /// <summary>
    /// A new instance per test means a fresh root; the constructor only creates the empty project
    /// folder, so each test writes just the manifests it needs.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("program").FullName;
    private string Project => Path.Combine(_root, "project");

    public ProgramTests() => Directory.CreateDirectory(Project);

    public void Dispose() => Directory.Delete(_root, true);

    private string Write(string relativePath, string content)
    {
        var path = Path.Combine(_root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    private (int ExitCode, string Output) Run(Dictionary<string, string>? environment, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = _root, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(typeof(global::ScaResolver.Program).Assembly.Location);
        args.ToList().ForEach(start.ArgumentList.Add);
        start.Environment["PATH"] = StubFolders.OnPath("CocoaPods");
        // Per-test variables are applied after PATH, so one named PATH would replace it; a null
        // dictionary adds nothing.
        foreach (var (name, value) in environment ?? new()) start.Environment[name] = value;
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }

    /// <summary>
    /// The -s value "project" is relative and resolves against the working directory, which Run
    /// sets to the root.
    /// </summary>
    private (int ExitCode, string Output) Offline(Dictionary<string, string>? environment, params string[] args) =>
        Run(environment, ["offline", "-s", "project", "-n", "demo", "-r", Path.Combine(_root, "result.json"), .. args]);

    internal const string PubspecLock = "packages:\n  http:\n    dependency: \"direct main\"\n    description:\n      name: http\n      url: \"https://pub.dev\"\n    source: hosted\n    version: \"1.2.1\"\nsdks:\n  dart: \">=3.3.0 <4.0.0\"\n";

    /// <summary>
    /// Alamofire 5.8.1 appears only as a child of Kingfisher, and only Kingfisher is declared, so
    /// Alamofire resolves as transitive and Kingfisher as direct.
    /// </summary>
    internal const string PodfileLock = "PODS:\n  - Alamofire (5.8.1)\n  - Kingfisher (7.10.0):\n    - Alamofire\n\nDEPENDENCIES:\n  - Kingfisher\n\nCOCOAPODS: 1.16.2\n";

    private void WritePods()
    {
        Write("project/ios/Podfile", "pod 'Kingfisher'\n");
        Write("project/ios/Podfile.lock", PodfileLock);
    }

    [Fact]
    public void EachVerbsHelpListsItsOptions()
    {
        foreach (var (verb, option) in new[] { ("offline", "--resolver-result-path"), ("online", "--save-evidence-path"), ("upload", "--manifests-path") })
        {
            var (exitCode, output) = Run(null, verb, "--help");
            // Help for any verb ends with exit code 5, the same code an unknown flag gets in
            // FailingRunsExitWithTheirCode.
            Assert.Equal(5, exitCode);
            Assert.Contains(option, output);
        }
    }

    [Fact]
    public void ConfigFileValuesFillWhatTheFlagsLeaveOut()
    {
        // The file names a scan path, a project name and a result path; the -n flag then overrides
        // only the name, so the result lands at from-file.json yet carries fromflag.
        var config = Write("config.yml", $"ScanPath: {Project}\nProjectName: fromfile\nResolverResultPath: {_root}/from-file.json\n");

        Assert.Equal(0, Run(null, "offline", "-c", config, "-n", "fromflag").ExitCode);

        var result = JsonConvert.DeserializeObject<SourceResolverResult>(File.ReadAllText(Path.Combine(_root, "from-file.json")))!;
        Assert.Equal((Project, "fromflag"), (result.ScanMetadata.ScanPath, result.ScanMetadata.ScanArguments.ProjectName));
    }

    [Theory]
    [InlineData(5, "--no-such-flag")]
    [InlineData(10, "-c", "settings.ini")]
    [InlineData(0, "--break-on-manifest-failure", "--bypass-exit-code")]
    public void FailingRunsExitWithTheirCode(int expected, params string[] args)
    {
        // Every row starts with a pubspec.lock whose bracket is never closed. An unknown flag
        // expects 5, a settings.ini that was never written expects 10, and breaking on manifest
        // failure with --bypass-exit-code expects 0.
        Write("project/pubspec.lock", "packages: [broken\n");

        Assert.Equal(expected, Offline(null, args).ExitCode);
    }

    [Fact]
    public void BreakOnManifestFailurePassesALockLeftToItsManifestAndBreaksOnABrokenOne()
    {
        WritePods();
        // Podfile.lock ends as NotFound because its Podfile resolves it, and that status does not
        // break the run; only the unreadable pubspec.lock turns the exit code to 9.
        Assert.Equal(0, Offline(null, "--break-on-manifest-failure").ExitCode);

        Write("project/pubspec.lock", "packages: [broken\n");
        Assert.Equal(9, Offline(null, "--break-on-manifest-failure").ExitCode);
    }

    [Fact]
    public void OfflineResolvesEveryManifestAndWritesTheResult()
    {
        Write("project/pubspec.lock", PubspecLock);
        WritePods();
        Write("project/requirements.txt", "pelalpha==1.0\n");
        var wheels = Directory.CreateDirectory(Path.Combine(_root, "wheels")).FullName;
        PipTests.Wheel(wheels, "pelalpha", "1.0", "pelgamma>=2");
        PipTests.Wheel(wheels, "pelgamma", "2.1");

        // PIP_NO_INDEX and PIP_FIND_LINKS make pip install only from the wheels folder, and
        // PYENV_VERSION=system makes pyenv use the system Python. pelalpha requires pelgamma>=2,
        // so pelgamma 2.1 comes back as transitive.
        var (exitCode, output) = Offline(new() { ["PIP_NO_INDEX"] = "1", ["PIP_FIND_LINKS"] = wheels, ["PYENV_VERSION"] = "system" });

        Assert.Equal(0, exitCode);
        Assert.Contains($"saved in the {Path.Combine(_root, "result.json")} file", output);
        var result = JsonConvert.DeserializeObject<SourceResolverResult>(File.ReadAllText(Path.Combine(_root, "result.json")))!;
        // Each expected string is the manifest, its status and its sorted dependencies, with "
        // (transitive)" on those not direct; Podfile.lock has none, hence its trailing space.
        Assert.Equal(["ios/Podfile FullResults Alamofire:Alamofire 5.8.1 (transitive), Kingfisher:Kingfisher 7.10.0", "ios/Podfile.lock NotFound ",
                "pubspec.lock FullResults http 1.2.1", "requirements.txt FullResults pelalpha 1.0, pelgamma 2.1 (transitive)"],
            result.DependencyResolutionResults.Select(r => $"{r.PackageManagerFile} {r.DependencyResolverStatus} "
                + string.Join(", ", r.Dependencies.Select(d => $"{d.Id.Name} {d.Id.Version}{(d.IsDirect ? "" : " (transitive)")}").Order())).Order());
    }

    [Fact]
    public void SbomFirstWritesTheCycloneDxSbom()
    {
        Write("project/pubspec.lock", PubspecLock);
        WritePods();

        Assert.Equal(0, Offline(null, "--enable-sbom-first", "--sbom-output-path", _root).ExitCode);

        var sbom = JsonDocument.Parse(File.ReadAllText(Path.Combine(_root, "sbom.json"))).RootElement;
        Assert.Equal("CycloneDX", sbom.GetProperty("bomFormat").GetString());
        // Only components carrying a purl are compared; CocoaPods purls keep the Name:Name form.
        Assert.Equal(["pkg:cocoapods/Alamofire:Alamofire@5.8.1", "pkg:cocoapods/Kingfisher:Kingfisher@7.10.0", "pkg:pub/http@1.2.1"],
            sbom.GetProperty("components").EnumerateArray().Where(c => c.TryGetProperty("purl", out _)).Select(c => c.GetProperty("purl").GetString()).Order());
        var kingfisher = sbom.GetProperty("dependencies").EnumerateArray().Single(d => d.GetProperty("ref").GetString() == "pkg:cocoapods/Kingfisher:Kingfisher@7.10.0");
        // Kingfisher's single dependsOn entry mirrors the Podfile lock, where Alamofire is its
        // only child.
        Assert.Equal("pkg:cocoapods/Alamofire:Alamofire@5.8.1", Assert.Single(kingfisher.GetProperty("dependsOn").EnumerateArray()).GetString());
    }

    [Fact]
    public void ContainerScanListsTheImagesOfDockerfilesAndComposeFiles()
    {
        // The second stage builds FROM the first stage's alias, so python is the only image taken
        // from the Dockerfile; image locations are relative to the project.
        Write("project/Dockerfile", "FROM python:3.12-slim AS build\nFROM build\n");
        Write("project/deploy/docker-compose.yml", "services:\n  web:\n    image: nginx:1.25\n");

        Assert.Equal(0, Offline(null, "--enable-container-scan", "--containers-result-path", Path.Combine(_root, "containers.json")).ExitCode);

        var images = JsonDocument.Parse(File.ReadAllText(Path.Combine(_root, "containers.json"))).RootElement.GetProperty("ContainerImages");
        Assert.Equal(["nginx 1.25 deploy/docker-compose.yml", "python 3.12-slim Dockerfile"], images.EnumerateArray()
            .Select(i => $"{i.GetProperty("ImageName")} {i.GetProperty("ImageTag")} {string.Join(",", i.GetProperty("ImageLocations").EnumerateArray())}").Order());
    }

    [Fact]
    public void SastResultsAreSavedFromTheSastServer()
    {
        // The SAST data folder is laid out by host: projects.json maps the name web to Id 7, whose
        // results.xml the run should fetch.
        Write("sast/127.0.0.1/projects.json", """[{"Id":7,"Name":"web"}]""");
        var results = File.ReadAllText(Write("sast/127.0.0.1/7/results.xml", "<results project=\"web\"><query name=\"SQL_Injection\"/></results>"));

        var (exitCode, output) = Offline(new() { ["SAST_STUB_DATA"] = Path.Combine(_root, "sast") }, "--sast-server", "http://127.0.0.1:8080",
            "--sast-username", "user", "--sast-password=s3cr3t-pw", "--sast-project-name", "web", "--sast-result-path", Path.Combine(_root, "sast.json"), "--log-level", "debug");

        Assert.Equal(0, exitCode);
        // The debug log of the command line masks a password given with "=".
        Assert.Contains("--sast-password=*************", output);
        // Besides the masked form, the raw password must not appear anywhere in standard output or
        // error.
        Assert.DoesNotContain("s3cr3t-pw", output);
        // The saved file holds the fetched XML text exactly, even though it is named .json.
        Assert.Equal(results, File.ReadAllText(Path.Combine(_root, "sast.json")));
    }
}
