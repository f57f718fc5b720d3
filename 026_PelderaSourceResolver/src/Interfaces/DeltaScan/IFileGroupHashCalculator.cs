/*
 * Turns package-manager file groups into results carrying the name, the hash and the
 * FixedPackagesVersions flag.
 */
namespace Peldera.SourceResolver.Interfaces.DeltaScan;

public interface IFileGroupHashCalculator
{
    IEnumerable<PackageManagerFileGroupResult> CalculatePackageManagerFileGroupHash(
        IDictionary<string, PackageManagerFileGroup> packageManagerFileGroups, bool ffDeltaScanEnable, int ffDeltaScanTtl);
}
