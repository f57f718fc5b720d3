/*
 * Wraps a NEST Elasticsearch client together with the environment name and the excluded tenant
 * list taken from configuration.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Infra;
using Peldera.SourceResolver.Interfaces.ElasticClient;
using Nest;

namespace Peldera.SourceResolver.ElasticClient
{
    [ExcludeFromCodeCoverage]
    public class ScaElasticClient : IScaElasticClient
    {
        public IElasticClient ElasticClient { get; }
        public string Environment { get; }
        public IEnumerable<string> ExcludedTenants { get; }

        public ScaElasticClient(IElasticConfig elasticConfig)
        {
            // The client is built only when host, username and password are all non-empty.
            // Otherwise ElasticClient stays null and callers must check it.
            if (!elasticConfig.ElasticHost.IsNullOrEmpty() && !elasticConfig.ElasticUsername.IsNullOrEmpty() && !elasticConfig.ElasticPassword.IsNullOrEmpty())
            {
                ElasticClient = GetElasticClient(elasticConfig);
            }

            Environment = elasticConfig.Environment;
            // The value is a comma-separated list with each entry trimmed, so "a, b" yields "a"
            // and "b".
            ExcludedTenants = elasticConfig.ExcludedTenants.Split(',').Select(p => p.Trim());
        }

        private static IElasticClient GetElasticClient(IElasticConfig elasticConfig)
        {
            var elasticHost = elasticConfig.ElasticHost;
            if (!Uri.IsWellFormedUriString(elasticHost, UriKind.Absolute))
            {
                elasticHost = "https://" + elasticConfig.ElasticHost;
            }

            return new Nest.ElasticClient(new ConnectionSettings(new Uri(elasticHost))
                .DefaultIndex("metrics*")
                .BasicAuthentication(elasticConfig.ElasticUsername, elasticConfig.ElasticPassword));
        }
    }
}
