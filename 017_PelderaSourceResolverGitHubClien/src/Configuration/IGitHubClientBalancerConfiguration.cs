/*
 * Declares the token setting read by ClientBalancer, which defaults to an empty string.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.GitHubClientBalancer.Configuration
{
    public interface IGitHubClientBalancerConfiguration
    {
        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        public string GithubToken { get; set; }
    }
}
