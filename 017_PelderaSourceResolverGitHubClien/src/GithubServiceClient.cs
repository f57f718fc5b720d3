/*
 * Wraps an Octokit GitHubClient with an Id and a UsedAt time, which the balancer uses to choose
 * the least recently used client. The constructors differ in whether they take a custom HTTP
 * client, a product name for the User-Agent header, and credentials. Credentials come from a
 * factory that is called once during construction. GithubServiceCredentials turns a bearer token,
 * or an id and password, into Octokit Credentials.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Peldera.Infra;
using Octokit;
using Octokit.Internal;

namespace Peldera.SourceResolver.GitHubClientBalancer
{
    public sealed class GithubServiceClient
    {
        private const string DefaultProductName = "dormeviaGithubService";
        public IGitHubClient Client { get;}
        private GithubServiceCredentials Credentials { get; }

        /// <summary>
        /// The construction time is in UTC, so among unused clients the one built earliest is
        /// picked first.
        /// </summary>
        public DateTime? UsedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// This random id is what UpdateClient matches on to stamp a client after use.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        
        public GithubServiceClient()
        {
            var product = new ProductHeaderValue(DefaultProductName);
            Client = new GitHubClient(new Connection(product));
        }
        
        public GithubServiceClient(IHttpClient httpClient)
        {
            var product = new ProductHeaderValue(DefaultProductName);
            Client = new GitHubClient(new Connection(product, httpClient));
        }

        /// <summary>
        /// Wraps a ready client as given; Credentials stays null, and Id and UsedAt still get their
        /// initial values.
        /// </summary>
        public GithubServiceClient(IGitHubClient client)
        {
            Client = client;
        }

        public GithubServiceClient(Func<GithubServiceCredentials> credentials)
        {
            Ensure.NotNull(nameof(credentials), credentials);
            var product = new ProductHeaderValue(DefaultProductName);

            // Any exception from the factory, such as an empty token rejected by
            // GithubServiceCredentials, propagates out of the constructor.
            Credentials = credentials();
            // Without a Connection, Octokit uses its own default HTTP client.
            Client = new GitHubClient(product)
            {
                Credentials = Credentials.Credentials
            };
        }
        
        public GithubServiceClient(Func<GithubServiceCredentials> credentials, IHttpClient httpClient)
        {
            Ensure.NotNull(nameof(credentials), credentials);
            var product = new ProductHeaderValue(DefaultProductName);

            Credentials = credentials();
            Client = new GitHubClient(new Connection(product, httpClient))
            {
                Credentials = Credentials.Credentials
            };
        }

        public GithubServiceClient(Func<GithubServiceCredentials> credentials, string product)
        {
            Ensure.NotNull(nameof(credentials), credentials);
            // The product name becomes the User-Agent product, so it must not be empty.
            Ensure.NotNullOrEmpty(nameof(product), product);
            var productHeaderValue = new ProductHeaderValue(product);

            Credentials = credentials();
            Client = new GitHubClient(productHeaderValue)
            {
                Credentials = Credentials.Credentials
            };
        }

        public GithubServiceClient(Func<GithubServiceCredentials> credentials, string product, IHttpClient httpClient)
        {
            Ensure.NotNull(nameof(credentials), credentials);
            Ensure.NotNullOrEmpty(nameof(product), product);
            var productHeaderValue = new ProductHeaderValue(product);

            Credentials = credentials();
            Client = new GitHubClient(new Connection(productHeaderValue, httpClient))
            {
                Credentials = Credentials.Credentials
            };
        }
    }
    
    [ExcludeFromCodeCoverage]
    public sealed class GithubServiceCredentials
    {
        public Credentials Credentials { get; }
        
        public GithubServiceCredentials(string token)
        {
            Ensure.NotNullOrEmpty(nameof(token), token);
            // Sends the token as a Bearer authorization header.
            Credentials = new Credentials(token, AuthenticationType.Bearer);
        }
        
        public GithubServiceCredentials(string id, string password)
        {
            Ensure.NotNullOrEmpty(nameof(id), id);
            Ensure.NotNullOrEmpty(nameof(password), password);
            // An id and password give basic authentication.
            Credentials = new Credentials(id, password);
        }
    }
}
