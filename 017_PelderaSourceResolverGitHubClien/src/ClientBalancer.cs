/*
 * Holds a list of GitHub clients and hands out whichever has the oldest UsedAt, giving
 * least-recently-used rotation. CreateClients fills the list from the configured token setting, or
 * adds one client without credentials. Callers then take a client with GetClient and report use
 * through UpdateClient, which moves the next pick on to another client. AddClient and GetClients
 * give direct access to the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.GitHubClientBalancer.Configuration;
using Peldera.SourceResolver.GitHubClientBalancer.Exceptions;
using Octokit.Internal;

namespace Peldera.SourceResolver.GitHubClientBalancer
{
    public sealed class ClientBalancer : IClientBalancer<GithubServiceClient>
    {
        private readonly IExtendedLogger _logger;
        private readonly IGitHubClientBalancerConfiguration _configuration;

        private List<GithubServiceClient> Clients { get; set; }

        public ClientBalancer(IExtendedLogger logger, IGitHubClientBalancerConfiguration configuration)
        {
            Clients = new List<GithubServiceClient>();
            _logger = logger;
            _configuration = configuration;
        }
        
        public void AddClient(GithubServiceClient client)
        {
            Clients.Add(client);
        }
        
        public void CreateClients(IHttpClient httpClient)
        {
            // The count before this call lets the catch block remove only the clients this call
            // added.
            var clientsBefore = Clients.Count;
            try
            {
                if (!string.IsNullOrEmpty(_configuration.GithubToken))
                {
                    // Tokens are separated by '-', so "a-b-c-d-e" yields five pieces. An empty
                    // piece, as from "a--b", makes GithubServiceCredentials reject it, and the
                    // catch block then takes over.
                    var tokens = _configuration.GithubToken.Trim().Split('-');

                    if (tokens.Any())
                    {
                        // Only the first four pieces are used: "a-b-c-d-e" builds clients for a,
                        // b, c and d.
                        tokens = tokens.Take(4).ToArray();
                        
                        foreach (var token in tokens)
                        {
                            Clients.Add(BuildClient(token, httpClient));
                        }
                        
                        _logger.Info("ClientBalancer - Clients successfully initialized.");
                        return;
                    }
                }
                
                _logger.Info("ClientBalancer - Default client successfully initialized.");
                // This client has no credentials, so its requests to GitHub are anonymous.
                Clients.Add(new GithubServiceClient(httpClient));
            }
            catch (Exception e)
            {
                // The token clients added before the failure are dropped with the bad setting.
                _logger.Warning("ClientBalancer - An error occurred while initializing the clients", e);
                Clients.RemoveRange(clientsBefore, Clients.Count - clientsBefore);
                Clients.Add(new GithubServiceClient(httpClient));
            }
        }

        public void UpdateClient(Guid id, DateTime usedAt)
        {
            // First throws InvalidOperationException when no client has this id.
            Clients.First(c => c.Id == id).UsedAt = usedAt;
        }

        public GithubServiceClient GetClient()
        {
            if (!Clients.Any())
            {
                throw new GitHubClientBalancerException("Unable to find configured clients.");
            }
            
            // OrderBy is stable, so clients with equal UsedAt come out in list order, and a null
            // UsedAt sorts before any date.
            return Clients.OrderBy(c => c.UsedAt).First();
        }

        public IList<GithubServiceClient> GetClients()
        {
            // Returns the list itself, so changes made by the caller affect later picks.
            return Clients;
        }
        
        private GithubServiceClient BuildClient(string token, IHttpClient httpClient)
        {
            // The token is captured by the lambda, which the client constructor calls once to
            // build its credentials.
            return new GithubServiceClient(() => new GithubServiceCredentials(token), httpClient);
        }
    }
}
