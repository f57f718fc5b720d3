/*
 * Shared default whose path comes from Path.GetTempFileName, which also creates an empty, uniquely
 * named file on disk.
 */
using System.IO;
using Peldera.CommandLineExecution.Abstractions;

namespace Peldera.CommandLineExecution.Implementations;

public sealed class DefaultFileSystemUtility : IFileSystemUtility
{
    private DefaultFileSystemUtility()
    {
    }
    
    public string GetTempFilePath() => Path.GetTempFileName();
    
    public static readonly IFileSystemUtility Instance = new DefaultFileSystemUtility();
}
