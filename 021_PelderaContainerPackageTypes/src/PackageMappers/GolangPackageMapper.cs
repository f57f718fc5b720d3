/*
 * Renames a Go toolchain package and trims its version to major.minor to suit the Linux
 * distribution, when the version contains "go" followed by a major.minor number; anything else
 * passes through unchanged.
 */
namespace Peldera.ContainerPackageTypes.PackageMappers;

using System.Text.RegularExpressions;

public static class GolangConsts
{
    public static readonly string StdlibGoVersionName = "go";
    public static readonly string StdLibPkgName = "stdlib";
    public static readonly string GolangPkgName = "golang";

    /// <summary>
    /// Group 1 captures only major.minor and the pattern is not anchored, so "go1.21.5" yields
    /// "1.21" and "devel go1.22rc1" yields "1.22".
    /// </summary>
    public static readonly string GolangVersionPattern =
        "go(\\d+\\.\\d+)";

    public static readonly string GoPkgNameShortened = "go";
}

public static class GolangPackageMapper
{
    public static (string packageName, string version) GetMappedGolangInfo(
        string packageName,
        string version,
        string distribution
    )
    {
        var match = Regex.Match(version, GolangConsts.GolangVersionPattern);
        if (!match.Success)
        {
            return (packageName, version);
        }

        var mappedGolangVersion = match.Groups[1].Value;

        // Distribution names match exactly and case-sensitively; for "1.21", debian gives
        // "golang-1.21", suse "go1.21", alpine "go", rhel "golang" and wolfi "go-1.21", and
        // unlisted distributions return the inputs unchanged.
        return distribution switch
        {
            "debian" or "ubuntu" => (
                $"{GolangConsts.GolangPkgName}-{mappedGolangVersion}",
                mappedGolangVersion
            ),
            "suse" or "sled" or "sles" => (
                $"{GolangConsts.GoPkgNameShortened}{mappedGolangVersion}",
                mappedGolangVersion
            ),
            "alpine" or "photon" => (
                GolangConsts.GoPkgNameShortened,
                mappedGolangVersion
            ),
            "ol" or "rocky" or "almalinux" or "amzn" or "rhel"
                or "cbl-mariner" => (
                GolangConsts.GolangPkgName,
                mappedGolangVersion
            ),
            "wolfi" or "chainguard" => (
                $"{GolangConsts.GoPkgNameShortened}-{mappedGolangVersion}",
                mappedGolangVersion
            ),
            _ => (packageName, version)
        };
    }
}
