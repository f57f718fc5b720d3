/*
 * Syft package kinds that SyftTypeMap keys map onto; UnknownPkg is 0, so a default value resolves
 * to Unsupported, and every member is the target of at least one key.
 */
namespace Peldera.ContainerPackageTypes;

public enum SyftPackageType
{
    UnknownPkg = 0,
    ApkPkg,
    AlpmPkg,
    GemPkg,
    DebPkg,
    RpmPkg,
    NpmPkg,
    PythonPkg,
    PhpComposerPkg,
    JavaPkg,
    JenkinsPluginPkg,
    GoModulePkg,
    RustPkg,
    KbPkg,
    DartPubPkg,
    DotnetPkg,
    CocoapodsPkg,
    ConanPkg,
    PortagePkg,
    HackagePkg,
    Rpkg,
    BinaryPkg,
    BitnamiPkg,
    ErlangPkg,
    GithubActionPkg,
    GithubActionWorkflowPkg,
    HexPkg,
    LinuxKernelPkg,
    LinuxKernelModulePkg,
    NixPkg,
    OpamPkg,
    LuaRocksPkg,
    SwiplPackPkg,
    TerraformPkg,
    WordpressPluginPkg,
    HomebrewPkg
}
