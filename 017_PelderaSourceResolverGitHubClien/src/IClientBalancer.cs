/*
 * Contract for balancing clients of type T: build them from an HTTP client, add one, mark one used
 * by id, pick one, or list all.
 */
using System;
using System.Collections.Generic;
using Octokit.Internal;

namespace Peldera.SourceResolver.GitHubClientBalancer
{
    public interface IClientBalancer<T>
    {
        void CreateClients(IHttpClient client);
        void AddClient(T client);
        void UpdateClient(Guid id, DateTime usedAt);
        T GetClient();
        IList<T> GetClients();
    }
}
