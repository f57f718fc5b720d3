namespace Peldera.SourceResolver.Infrastructure;

/// <summary>
/// Limits shared by the archives of one scan: the bytes they may write in total, and per archive
/// the number of entries and the ratio of written to compressed bytes.
/// </summary>
public sealed class ExtractionBudget
{
    private long _remainingBytes;

    public ExtractionBudget(long maxBytes, int maxEntries, float maxRatio)
    {
        _remainingBytes = maxBytes;
        MaxEntries = maxEntries;
        MaxRatio = maxRatio;
    }

    public int MaxEntries { get; }

    public float MaxRatio { get; }

    public void EnsureCanConsume(long bytes)
    {
        if (bytes > _remainingBytes)
            throw new InvalidOperationException($"Extracting {bytes} more bytes exceeds the extraction budget ({_remainingBytes} bytes left).");
    }

    public void Consume(long bytes)
    {
        EnsureCanConsume(bytes);
        _remainingBytes -= bytes;
    }
}
