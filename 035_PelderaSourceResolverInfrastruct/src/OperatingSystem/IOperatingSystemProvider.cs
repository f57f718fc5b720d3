/*
 * Exposes System.OperatingSystem.IsWindows through an injectable interface; it is evaluated on
 * each property read.
 */
namespace Peldera.SourceResolver.Infrastructure.OperatingSystem;

public interface IOperatingSystemProvider
{
    bool IsWindows { get; }
}

public sealed class OperatingSystemProvider : IOperatingSystemProvider
{
    public bool IsWindows => System.OperatingSystem.IsWindows();
}
