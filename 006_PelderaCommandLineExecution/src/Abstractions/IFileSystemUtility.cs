/*
 * Supplies a temporary file path for commands that write their output to a file.
 */
namespace Peldera.CommandLineExecution.Abstractions;

public interface IFileSystemUtility
{
    string GetTempFilePath();
}
