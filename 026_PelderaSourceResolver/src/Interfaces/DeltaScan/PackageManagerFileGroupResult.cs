/*
 * The hash of one package manager's file group, with its FixedPackagesVersions flag.
 */
namespace Peldera.SourceResolver.Interfaces.DeltaScan;

public sealed record PackageManagerFileGroupResult(string PackageManager, string Hash, bool FixedPackagesVersions);
