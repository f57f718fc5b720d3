/*
 * Thin platform checks over RuntimeInformation; LocalCommandLineService aliases this class because
 * its name clashes with System.OperatingSystem.
 */
using System.Runtime.InteropServices;

namespace Peldera.CommandLineExecution.Utilities;

public static class OperatingSystem
{
    public static bool IsWindows() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    
    public static bool IsMacOs() => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    
    public static bool IsLinux() => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
}
