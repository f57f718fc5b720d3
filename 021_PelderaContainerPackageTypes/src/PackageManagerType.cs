/*
 * Package manager categories that Syft types resolve to; values count up from Npm = 0, except Oval
 * at 100 and Unsupported at -1.
 */
namespace Peldera.ContainerPackageTypes;

public enum PackageManagerType
{
    Npm = 0,
    Nuget,
    Maven,
    Python,
    Php,
    Ios,
    Go,
    Cpp,
    Ruby,
    JenkinsPlugin,
    Alpm,
    Portage,
    Hackage,
    Rust,
    Kb,
    DartPub,
    R,
    Binary,
    Bitnami,
    Erlang,
    GithubAction,
    Hex,
    LinuxKernel,
    Nix,
    Opam,
    LuaRocks,
    SwiplPack,
    Terraform,
    WordpressPlugin,
    Homebrew,
    Oval = 100,
    Unsupported = -1,
}
