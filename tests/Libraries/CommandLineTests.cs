using Peldera.CommandLineExecution.Abstractions;
using Peldera.CommandLineExecution.Implementations;
using Xunit;

namespace ScaResolver.Tests.Libraries;

public class CommandLineTests
{
    private readonly LocalCommandLineService _service = new(new TestLogger());

    [Fact]
    public void EchoReturnsOutputAndZeroExitCode()
    {
        // echo ends its output with a newline, so the expected "hello" means the output comes back
        // trimmed.
        var result = _service.ExecuteCommand(Path.GetTempPath(), "echo hello");

        Assert.Equal("hello", result.Output);
        Assert.Equal("", result.Error);
        Assert.Equal(0, result.ExitCode);
    }

    [Fact]
    public void FailingCommandReturnsErrorAndExitCode()
    {
        // The command runs through a shell, so redirection and ';' work, and stderr lands in
        // Error.
        var result = _service.ExecuteCommand(Path.GetTempPath(), "echo oops 1>&2; exit 3");

        Assert.Equal("", result.Output);
        Assert.Equal("oops", result.Error);
        Assert.Equal(3, result.ExitCode);
    }

    [Fact]
    public void GivenVariablesAreAddedToTheInheritedEnvironment()
    {
        // HOME comes from the inherited environment, and PEL_GIVEN exists only because it is
        // passed here.
        var result = _service.ExecuteCommand(Path.GetTempPath(), "echo $PEL_GIVEN:$HOME", true, new Dictionary<string, string> { ["PEL_GIVEN"] = "given" });

        Assert.Equal($"given:{Environment.GetEnvironmentVariable("HOME")}", result.Output);
    }

    /// <summary>
    /// Pins the temp output file into the given folder so the test controls where it is written.
    /// </summary>
    private sealed class TempFileIn(string folder) : IFileSystemUtility
    {
        public string GetTempFilePath() => Path.Combine(folder, "output.txt");
    }

    [Fact]
    public void OutputFileInAFolderWithASpaceHoldsTheOutputOfAFailingCommand()
    {
        // The folder name contains a space, so the output file path must survive quoting.
        var folder = Directory.CreateTempSubdirectory("output file").FullName;
        var service = new LocalCommandLineService(new TestLogger(), fileSystemUtility: new TempFileIn(folder));

        // grep -c prints 0 on empty input and exits 1, so the output file must be read even when
        // the exit code is not zero.
        var result = service.ExecuteCommandAndReadOutputFile(folder, "grep -c x /dev/null");

        Assert.Equal(("0", 1), (result.Output.Trim(), result.ExitCode));
    }
}
