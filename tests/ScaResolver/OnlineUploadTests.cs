/*
 * Drives the built program's online and upload verbs in child processes against the cloud data
 * folder under the test's temporary root, then checks exit codes, console output and the files the
 * runs leave behind. The constructor writes one pubspec.lock and an iOS Podfile with its lock, so
 * every online run finds the same dependencies. Online fixes the project path, name and cloud URL
 * and appends each test's own flags before handing everything to Run. Dispose removes the whole
 * root, cloud data included.
 */
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ScaResolver.Tests.ScaResolver;

/// <summary>
/// `online` and `upload` run as the built program against the cloud stand-in (stubs/ScaAppClient), whose data
/// folder is set per run through SCA_APP_STUB_DATA; failing runs end with Environment.Exit, so each run is a process.
/// </summary>
[Collection("Environment")]
public class OnlineUploadTests : IDisposable
{
    private const string Url = "http://127.0.0.1:5080";
    /// <summary>
    /// Three dependencies follow from the fixture files: http from pubspec.lock, plus Kingfisher
    /// and its child Alamofire from the Podfile lock; http and Kingfisher are the two declared
    /// directly.
    /// </summary>
    private const string Totals = "Dependencies Found :\t\t\t3 (from which 2 are direct)";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own root and cloud folder.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("online").FullName;
    private string Cloud => Path.Combine(_root, "cloud");

    public OnlineUploadTests()
    {
        Write("project/pubspec.lock", ProgramTests.PubspecLock);
        Write("project/ios/Podfile", "pod 'Kingfisher'\n");
        Write("project/ios/Podfile.lock", ProgramTests.PodfileLock);
    }

    public void Dispose() => Directory.Delete(_root, true);

    private string Write(string relativePath, string content)
    {
        var path = Path.Combine(_root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    private (int ExitCode, string Output) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = _root, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(typeof(global::ScaResolver.Program).Assembly.Location);
        args.ToList().ForEach(start.ArgumentList.Add);
        // The cloud folder is passed on every run even before it exists; a run that never reaches
        // the cloud leaves it uncreated, which the disabled-analysis test checks.
        start.Environment["SCA_APP_STUB_DATA"] = Cloud;
        start.Environment["PATH"] = StubFolders.OnPath("CocoaPods");
        using var process = Process.Start(start)!;
        // Standard error is read asynchronously while standard output is read to the end, so
        // neither pipe can fill up and block the child; the two texts are joined with output
        // first.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }

    private (int ExitCode, string Output) Online(params string[] args) =>
        Run(["online", "-s", Path.Combine(_root, "project"), "-n", "demo", "--sca-app-url", Url, .. args]);

    [Fact]
    public void OnlineUploadsBothManifestsPrintsTheSummaryAndSavesTheReport()
    {
        var (exitCode, output) = Online("-a", "acme", "-u", "user", "-p", "secret", "--report-extension", "json", "--report-path", _root);

        Assert.Equal(0, exitCode);
        Assert.Contains(Totals, output);
        Assert.Contains($"Full report available at: {Url}/#/projects/", output);
        var report = JObject.Parse(File.ReadAllText(Path.Combine(_root, "demo_RiskReport.json")));
        // CocoaPods package names appear as Name:Name; ordinal order keeps the comparison
        // independent of culture.
        Assert.Equal(["Alamofire:Alamofire", "Kingfisher:Kingfisher", "http"], report["Packages"]!.Select(p => (string)p["Name"]!).Order(StringComparer.Ordinal));
    }

    [Theory]
    [InlineData(8, true, "high", "secret")]
    [InlineData(6, null, "high", "secret")]
    [InlineData(0, false, "critical", "secret")]
    [InlineData(3, null, null, "")]
    public void BreakingPolicyThresholdAndSignInSetTheExitCode(int expected, bool? breakBuild, string? threshold, string password)
    {
        // The advisory marks the fixture's http 1.2.1 as High, which the High rule and a high
        // threshold catch and the Critical ones do not. Rows: BreakBuild true gives 8 and one
        // violation line; no policies with a high threshold gives 6; a non-breaking policy with a
        // critical threshold gives 0; an empty password with neither policies nor threshold
        // expects 3.
        Write("cloud/advisories.json", """[{"Package":"http","Version":"1.2.1","Severity":"High"}]""");
        // Beside the violated one: a breaking policy not violated, and one without Actions.
        if (breakBuild != null)
            Write("cloud/policies.json", $$"""
                [{"Name":"No highs","Actions":{"BreakBuild":{{breakBuild.Value.ToString().ToLower()}}},"Rules":[{"Name":"High","MinSeverity":"High"}]},
                {"Name":"No criticals","Actions":{"BreakBuild":true},"Rules":[{"Name":"Critical","MinSeverity":"Critical"}]},{"Name":"Watch","Rules":[{"Name":"Any"}]}]
                """);
        string[] args = ["-a", "acme", "-u", "user", "-p", password];

        var (exitCode, output) = Online(threshold == null ? args : [.. args, "--severity-threshold", threshold]);

        Assert.Equal(expected, exitCode);
        // Only lines ending in " violated!" are kept, cut after their last ']' and trimmed, so a
        // prefixed line like "[info] No highs violated!" yields "No highs violated!"; only the
        // BreakBuild row expects any.
        Assert.Equal(expected == 8 ? ["No highs violated!"] : [], output.Split('\n').Select(l => l.Trim()).Where(l => l.EndsWith(" violated!")).Select(l => l[(l.LastIndexOf(']') + 1)..].Trim()));
    }

    [Fact]
    public void DisabledCloudAnalysisSavesTheEvidenceWithoutSignInOrUpload()
    {
        // Bare file names: both files go to the working folder.
        var (exitCode, output) = Online("-l", "--save-evidence-path", "evidence.json", "--enable-container-scan", "--containers-result-path", "containers.json");

        Assert.Equal(0, exitCode);
        Assert.Contains("were not analyzed in the cloud", output);
        // Three results, one each for pubspec.lock, ios/Podfile and ios/Podfile.lock.
        Assert.Equal(3, JObject.Parse(File.ReadAllText(Path.Combine(_root, "evidence.json")))["DependencyResolutionResults"]!.Count());
        Assert.True(File.Exists(Path.Combine(_root, "containers.json")));
        // With -l the run never contacts the cloud, so its data folder is never created.
        Assert.False(Directory.Exists(Cloud));
    }

    [Fact]
    public void UploadSendsTheOfflineResultWithContainersAndSastResults()
    {
        Write("project/Dockerfile", "FROM nginx:1.25\n");
        var (result, containers) = (Path.Combine(_root, "result.json"), Path.Combine(_root, "containers.json"));
        var sast = Write("sast.xml", "<results project=\"web\"/>");
        // The offline run has to succeed first, because its result and containers files are the
        // inputs the upload reads.
        Assert.Equal(0, Run("offline", "-s", Path.Combine(_root, "project"), "-n", "demo", "-r", result, "--enable-container-scan", "--containers-result-path", containers).ExitCode);

        var (exitCode, output) = Run("upload", "-n", "demo", "-r", result, "--sca-app-url", Url, "-a", "acme", "-u", "user", "-p", "secret",
            "--containers-result-path", containers, "--sast-result-path", sast);

        Assert.Equal(0, exitCode);
        Assert.Contains(Totals, output);
        Assert.Contains("Containers Vulnerabilities Results", output);
        // The cloud keeps each upload as one file under scans; its SastResults field holds the XML
        // file's text unchanged.
        var scan = JObject.Parse(File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(Cloud, "scans")))));
        Assert.Equal(("<results project=\"web\"/>", "nginx"), ((string)scan["SastResults"]!, (string)scan["Containers"]!["ContainerImages"]![0]!["ImageName"]!));
    }
}
