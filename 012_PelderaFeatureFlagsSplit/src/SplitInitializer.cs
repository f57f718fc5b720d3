/*
 * Starts Split client initialization on a thread-pool task, so callers can wait for readiness
 * before evaluating flags.
 */
using System;
using Peldera.FeatureFlags;
using Splitio.Services.Client.Interfaces;
using System.Threading.Tasks;

namespace Peldera.FeatureFlags.Split
{
    public class SplitInitializer : IFeatureFlagsInitializer, IDisposable
    {
        private readonly ISplitClientFactory _splitClientFactory;

        public SplitInitializer(ISplitClientFactory splitClientFactory)
        {
            _splitClientFactory = splitClientFactory;
        }

        /// <summary>
        /// Does nothing; the factory's own Dispose destroys the client.
        /// </summary>
        public void Dispose()
        {
        }

        public Task Initialize()
        {
            // If initialization fails after all retries, the returned task is faulted with that
            // exception.
            return Task.Run(() => _splitClientFactory.Create());
        }
    }
}
