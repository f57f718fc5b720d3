namespace ScaResolver.Versioning;

/// <summary>
/// The tool's version is the version of this assembly.
/// </summary>
public class ScaResolverVersionInfoProvider : IScaResolverVersionInfoProvider
{
    public ScaResolverVersionInfo GetScaResolverVersion() =>
        new(typeof(ScaResolverVersionInfoProvider).Assembly.GetName().Version!.ToString(3));
}
