using Peldera.CommandLineExecution.Implementations;
using Xunit;

namespace ScaResolver.Tests.Libraries;

public class CommandLineTests
{
    private readonly LocalCommandLineService _service = new(new TestLogger());

    [Fact]
    public void EchoReturnsOutputAndZeroExitCode()
    {
        var result = _service.ExecuteCommand(Path.GetTempPath(), "echo hello");

        Assert.Equal("hello", result.Output);
        Assert.Equal("", result.Error);
        Assert.Equal(0, result.ExitCode);
    }

    [Fact]
    public void FailingCommandReturnsErrorAndExitCode()
    {
        var result = _service.ExecuteCommand(Path.GetTempPath(), "echo oops 1>&2; exit 3");

        Assert.Equal("", result.Output);
        Assert.Equal("oops", result.Error);
        Assert.Equal(3, result.ExitCode);
    }
}
