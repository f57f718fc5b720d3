/*
 * PredictScanTimeService treats a null ElasticClient as no client, and filters its queries by
 * Environment and ExcludedTenants.
 */
using Nest;

namespace Peldera.SourceResolver.Interfaces.ElasticClient
{
    public interface IScaElasticClient
    {
        IElasticClient ElasticClient { get; }
        string Environment { get; }
        IEnumerable<string> ExcludedTenants { get; }
    }
}
