/*
 * Turns raw Syft package type strings into the program's package manager categories in two steps:
 * SyftTypeMap looks the string up to get a SyftPackageType, and ResolveSyftPackageType folds that
 * into a PackageManagerType. GetPackageManagerTypeName then turns a category back into its member
 * name as a string. Each step can merge several inputs into one output, so the chain narrows as it
 * goes; "apk", "deb" and "rpm" all end as Oval. Trace: "erlang-otp" gives ErlangPkg, which
 * resolves to Hex, which is named "Hex".
 */
namespace Peldera.ContainerPackageTypes;

using System.Collections.Generic;

/// <summary>
/// Holds no state besides SyftTypeMap, which is built once when the class is first used; both
/// switch methods are pure lookups with no side effects.
/// </summary>
public static class PackageTypeDictionaries
{
    /// <summary>
    /// Every declared SyftPackageType member has an explicit arm, and several merge: ApkPkg, DebPkg
    /// and RpmPkg become Oval; GithubActionPkg and GithubActionWorkflowPkg become GithubAction;
    /// LinuxKernelPkg and LinuxKernelModulePkg become LinuxKernel; ErlangPkg and HexPkg both become
    /// Hex, so the Erlang category is never produced here. UnknownPkg becomes Unsupported rather
    /// than throwing. The discard arm throws InvalidCastException, which today only an undeclared
    /// value such as (SyftPackageType)99 reaches; a member added to the enum without an arm here
    /// would reach it too.
    /// </summary>
    public static PackageManagerType ResolveSyftPackageType(
        SyftPackageType syftPackageType) =>
            syftPackageType switch
            {
                SyftPackageType.ApkPkg
                    or SyftPackageType.DebPkg
                    or SyftPackageType.RpmPkg
                    => PackageManagerType.Oval,
                SyftPackageType.GemPkg =>
                    PackageManagerType.Ruby,
                SyftPackageType.NpmPkg =>
                    PackageManagerType.Npm,
                SyftPackageType.PythonPkg =>
                    PackageManagerType.Python,
                SyftPackageType.PhpComposerPkg =>
                    PackageManagerType.Php,
                SyftPackageType.JavaPkg =>
                    PackageManagerType.Maven,
                SyftPackageType.GoModulePkg =>
                    PackageManagerType.Go,
                SyftPackageType.DotnetPkg =>
                    PackageManagerType.Nuget,
                SyftPackageType.CocoapodsPkg =>
                    PackageManagerType.Ios,
                SyftPackageType.ConanPkg =>
                    PackageManagerType.Cpp,
                SyftPackageType.JenkinsPluginPkg =>
                    PackageManagerType.JenkinsPlugin,
                SyftPackageType.AlpmPkg =>
                    PackageManagerType.Alpm,
                SyftPackageType.PortagePkg =>
                    PackageManagerType.Portage,
                SyftPackageType.HackagePkg =>
                    PackageManagerType.Hackage,
                SyftPackageType.RustPkg =>
                    PackageManagerType.Rust,
                SyftPackageType.KbPkg =>
                    PackageManagerType.Kb,
                SyftPackageType.DartPubPkg =>
                    PackageManagerType.DartPub,
                SyftPackageType.Rpkg =>
                    PackageManagerType.R,
                SyftPackageType.BinaryPkg =>
                    PackageManagerType.Binary,
                SyftPackageType.BitnamiPkg =>
                    PackageManagerType.Bitnami,
                SyftPackageType.ErlangPkg =>
                    PackageManagerType.Hex,
                SyftPackageType.GithubActionPkg
                or SyftPackageType.GithubActionWorkflowPkg =>
                    PackageManagerType.GithubAction,
                SyftPackageType.HexPkg =>
                    PackageManagerType.Hex,
                SyftPackageType.LinuxKernelPkg
                or SyftPackageType.LinuxKernelModulePkg =>
                    PackageManagerType.LinuxKernel,
                SyftPackageType.NixPkg =>
                    PackageManagerType.Nix,
                SyftPackageType.OpamPkg =>
                    PackageManagerType.Opam,
                SyftPackageType.LuaRocksPkg =>
                    PackageManagerType.LuaRocks,
                SyftPackageType.SwiplPackPkg =>
                    PackageManagerType.SwiplPack,
                SyftPackageType.TerraformPkg =>
                    PackageManagerType.Terraform,
                SyftPackageType.WordpressPluginPkg =>
                    PackageManagerType.WordpressPlugin,
                SyftPackageType.HomebrewPkg =>
                    PackageManagerType.Homebrew,
                SyftPackageType.UnknownPkg =>
                    PackageManagerType.Unsupported,
        _ =>
                    throw new System.InvalidCastException(
                        $"Failed to cast syft package type: {syftPackageType} into SupportedPackageManagerPrefixType")
            };

    /// <summary>
    /// Returns the member's declared name, so DartPub gives "DartPub" and Unsupported gives
    /// "Unsupported". Oval and Erlang have no arm, so like any undeclared value they fall to the
    /// discard and throw ArgumentException; callers must not pass the Oval result that
    /// ResolveSyftPackageType gives for "apk", "deb" or "rpm". The arms are not in enum order, so
    /// when a member is added, check the whole list rather than only its end.
    /// </summary>
    public static string GetPackageManagerTypeName(
        PackageManagerType packageManagerType) =>
            packageManagerType switch
            {
                PackageManagerType.Npm =>
                    nameof(PackageManagerType.Npm),
                PackageManagerType.Nuget =>
                    nameof(PackageManagerType.Nuget),
                PackageManagerType.Maven =>
                    nameof(PackageManagerType.Maven),
                PackageManagerType.Python =>
                    nameof(PackageManagerType.Python),
                PackageManagerType.Php =>
                    nameof(PackageManagerType.Php),
                PackageManagerType.Ios =>
                    nameof(PackageManagerType.Ios),
                PackageManagerType.Go =>
                    nameof(PackageManagerType.Go),
                PackageManagerType.Cpp =>
                    nameof(PackageManagerType.Cpp),
                PackageManagerType.JenkinsPlugin =>
                    nameof(PackageManagerType.JenkinsPlugin),
                PackageManagerType.Alpm =>
                    nameof(PackageManagerType.Alpm),
                PackageManagerType.Portage =>
                    nameof(PackageManagerType.Portage),
                PackageManagerType.Hackage =>
                    nameof(PackageManagerType.Hackage),
                PackageManagerType.Rust =>
                    nameof(PackageManagerType.Rust),
                PackageManagerType.Kb =>
                    nameof(PackageManagerType.Kb),
                PackageManagerType.DartPub =>
                    nameof(PackageManagerType.DartPub),
                PackageManagerType.Ruby =>
                    nameof(PackageManagerType.Ruby),
                PackageManagerType.R =>
                    nameof(PackageManagerType.R),
                PackageManagerType.Binary =>
                    nameof(PackageManagerType.Binary),
                PackageManagerType.Bitnami =>
                    nameof(PackageManagerType.Bitnami),
                PackageManagerType.GithubAction =>
                    nameof(PackageManagerType.GithubAction),
                PackageManagerType.Hex =>
                    nameof(PackageManagerType.Hex),
                PackageManagerType.LinuxKernel =>
                    nameof(PackageManagerType.LinuxKernel),
                PackageManagerType.Nix =>
                    nameof(PackageManagerType.Nix),
                PackageManagerType.Opam =>
                    nameof(PackageManagerType.Opam),
                PackageManagerType.LuaRocks =>
                    nameof(PackageManagerType.LuaRocks),
                PackageManagerType.SwiplPack =>
                    nameof(PackageManagerType.SwiplPack),
                PackageManagerType.Terraform =>
                    nameof(PackageManagerType.Terraform),
                PackageManagerType.WordpressPlugin =>
                    nameof(PackageManagerType.WordpressPlugin),
                PackageManagerType.Homebrew =>
                    nameof(PackageManagerType.Homebrew),
                PackageManagerType.Unsupported =>
                    nameof(PackageManagerType.Unsupported),
                _ => throw new System.ArgumentException(
                            $"PackageManagerType not expected: {packageManagerType}",
                            nameof(packageManagerType)
                        )
            };

    /// <summary>
    /// Keys use the default case-sensitive comparer, so "R-package" matches but "r-package" does
    /// not, and an unlisted key makes ConvertToPackageManagerType return null. Several keys share a
    /// value: "pod" and "swift" give CocoapodsPkg, "java-archive" and "graalvm-native-image" give
    /// JavaPkg, and "php-composer", "php-pecl" and "php-pear" give PhpComposerPkg, later Php. Every
    /// SyftPackageType member is the value of at least one key, so a lookup result never hits the
    /// throwing arm of ResolveSyftPackageType. Listing a key twice makes the initializer's Add
    /// throw, which fails initialization of the whole class.
    /// </summary>
    public static readonly Dictionary<string, SyftPackageType>
        SyftTypeMap = new()
        {
            { "UnknownPackage", SyftPackageType.UnknownPkg },
            { "apk", SyftPackageType.ApkPkg },
            { "alpm", SyftPackageType.AlpmPkg },
            { "gem", SyftPackageType.GemPkg },
            { "deb", SyftPackageType.DebPkg },
            { "rpm", SyftPackageType.RpmPkg },
            { "npm", SyftPackageType.NpmPkg },
            { "python", SyftPackageType.PythonPkg },
            { "php-composer", SyftPackageType.PhpComposerPkg },
            { "java-archive", SyftPackageType.JavaPkg },
            { "jenkins-plugin", SyftPackageType.JenkinsPluginPkg },
            { "go-module", SyftPackageType.GoModulePkg },
            { "rust-crate", SyftPackageType.RustPkg },
            { "msrc-kb", SyftPackageType.KbPkg },
            { "dart-pub", SyftPackageType.DartPubPkg },
            { "dotnet", SyftPackageType.DotnetPkg },
            { "pod", SyftPackageType.CocoapodsPkg },
            { "conan", SyftPackageType.ConanPkg },
            { "portage", SyftPackageType.PortagePkg },
            { "hackage", SyftPackageType.HackagePkg },
            { "R-package", SyftPackageType.Rpkg },
            { "swift", SyftPackageType.CocoapodsPkg },
            { "graalvm-native-image", SyftPackageType.JavaPkg },
            { "binary", SyftPackageType.BinaryPkg },
            { "bitnami", SyftPackageType.BitnamiPkg },
            { "erlang-otp", SyftPackageType.ErlangPkg },
            {
                "github-action",
                SyftPackageType.GithubActionPkg
            },
            {
                "github-action-workflow",
                SyftPackageType.GithubActionWorkflowPkg
            },
            { "hex", SyftPackageType.HexPkg },
            { "linux-kernel", SyftPackageType.LinuxKernelPkg },
            { "linux-kernel-module",
                SyftPackageType.LinuxKernelModulePkg },
            { "nix", SyftPackageType.NixPkg },
            { "opam", SyftPackageType.OpamPkg },
            { "php-pecl", SyftPackageType.PhpComposerPkg },
            { "php-pear", SyftPackageType.PhpComposerPkg },
            { "lua-rocks", SyftPackageType.LuaRocksPkg },
            { "swiplpack", SyftPackageType.SwiplPackPkg },
            { "terraform", SyftPackageType.TerraformPkg },
            { "wordpress-plugin",
                SyftPackageType.WordpressPluginPkg },
            { "homebrew", SyftPackageType.HomebrewPkg },
        };
}
