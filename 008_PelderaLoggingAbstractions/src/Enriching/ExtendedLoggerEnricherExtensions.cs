/*
 * Turns an object's public properties into a name-to-value dictionary for an enricher, returning a
 * do-nothing disposable when nothing would be added.
 */
using System.Reflection;

namespace Peldera.Logging.Abstractions.Enriching;

public static class ExtendedLoggerEnricherExtensions
{
    public static IDisposable Enrich(this IExtendedLoggerEnricher enricher, object properties)
    {
        if (properties is null) return new NoOpDisposable();

        var propsTypes = properties.GetType().GetProperties();
        if (propsTypes.Length == 0) return new NoOpDisposable();

        // Null values are dropped, so { A = 1, B = null } passes only A; each getter is read
        // twice.
        var propertyDictionary = propsTypes
            .Where(x => x.GetValue(properties) is not null)
            .ToDictionary(x => x.Name, x => x.GetValue(properties))!;
        if (propertyDictionary.Count == 0) return new NoOpDisposable();

        return enricher.Enrich(propertyDictionary);
    }

    private class NoOpDisposable : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
