/*
 * These are the lock file names looked for in the lock directory, plus a scan pattern for pnpm
 * lock files.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Npm;

public static class Constants
{
    public const string PackageLockFileName = "package-lock.json";
    public const string ShrinkwrapFileName = "npm-shrinkwrap.json";
    public static readonly ScanFilePattern PnpmLockfileScanPattern = new("pnpm-lock.yaml");
}
