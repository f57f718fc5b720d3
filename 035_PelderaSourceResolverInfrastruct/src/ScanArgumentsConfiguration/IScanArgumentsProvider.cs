namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

public interface IScanArgumentsProvider
{
    IScanArguments GetScanArguments();

    void SetScanArguments(IScanArguments scanArguments);
}

/// <summary>
/// Holds the arguments of the running scan; null until the first scan sets them.
/// </summary>
public sealed class ScanArgumentsProvider : IScanArgumentsProvider
{
    private IScanArguments _scanArguments;

    public IScanArguments GetScanArguments() => _scanArguments;

    public void SetScanArguments(IScanArguments scanArguments) => _scanArguments = scanArguments;
}
