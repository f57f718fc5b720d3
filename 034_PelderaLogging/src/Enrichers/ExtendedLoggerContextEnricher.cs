using Microsoft.Extensions.Logging;
using Peldera.Logging.Abstractions.Enriching;

namespace Peldera.Logging.Enrichers;

/// <summary>
/// Enriches by opening a logger scope with the given properties.
/// </summary>
public class ExtendedLoggerContextEnricher : IExtendedLoggerEnricher
{
    private readonly ILogger<ExtendedLoggerContextEnricher> _logger;

    public ExtendedLoggerContextEnricher(ILogger<ExtendedLoggerContextEnricher> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public IDisposable Enrich(IDictionary<string, object> properties)
    {
        // A provider without scope support may return null; callers always dispose the result.
        return _logger.BeginScope(properties) ?? new NoOpDisposable();
    }

    private class NoOpDisposable : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
