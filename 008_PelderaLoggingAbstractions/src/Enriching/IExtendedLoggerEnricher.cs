/*
 * Takes a name-to-value property map and returns a disposable handle.
 */
namespace Peldera.Logging.Abstractions.Enriching;

public interface IExtendedLoggerEnricher
{
    IDisposable Enrich(IDictionary<string, object> properties);
}
