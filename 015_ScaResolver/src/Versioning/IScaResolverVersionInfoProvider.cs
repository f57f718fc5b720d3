/*
 * Supplies the tool's version; the implementation reads this assembly's version to three parts.
 */
namespace ScaResolver.Versioning;

public interface IScaResolverVersionInfoProvider
{
    ScaResolverVersionInfo GetScaResolverVersion();
}
