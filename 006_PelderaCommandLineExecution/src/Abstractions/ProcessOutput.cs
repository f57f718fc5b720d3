/*
 * Immutable result of one run: captured output and error, either of which may be null, plus the
 * exit code.
 */
namespace Peldera.CommandLineExecution.Abstractions;

public sealed class ProcessOutput
{
    public ProcessOutput(string? output, string? error, int exitCode)
    {
        Output = output;
        Error = error;
        ExitCode = exitCode;
    }

    public string? Output { get; }
    
    public string? Error { get; }
    
    public int ExitCode { get; }
}
