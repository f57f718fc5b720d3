/*
 * The three verbs; the online and upload extensions record theirs in
 * ScaResolverConfiguration.Mode.
 */
namespace ScaResolver.Verbs;

public enum ExecutionMode
{
    Online,
    Offline,
    Upload
}
