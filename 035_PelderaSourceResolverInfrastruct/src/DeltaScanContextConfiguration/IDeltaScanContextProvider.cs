namespace Peldera.SourceResolver.Infrastructure.DeltaScanContextConfiguration;

/// <summary>
/// Handed to the scan executor for the delta scan of the running scan.
/// </summary>
public interface IDeltaScanContextProvider
{
}

public sealed class DeltaScanContextProvider : IDeltaScanContextProvider
{
}
