/*
 * Builds one Split client and keeps it, creating it only on the first Create call, with a lock and
 * a flag that is checked twice. Initialization picks options for either the cloud service or a
 * local file. It then waits for the client to become ready, retrying through Polly with longer
 * timeouts and logging each failed attempt. Dispose destroys the client and clears the flag, so
 * the next Create builds a new client.
 */
using System;
using Peldera.FeatureFlags;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Polly;
using Splitio.Services.Client.Classes;
using Splitio.Services.Client.Interfaces;

namespace Peldera.FeatureFlags.Split
{
    public class SplitClientFactory : ISplitClientFactory, IDisposable
    {
        private const string LocalhostModeApiKey = "localhost";
        private readonly IFeatureFlagsConfiguration _featureFlagsConfiguration;
        private readonly IExtendedLogger _extendedLogger;
        private readonly object _lock;
        /// <summary>
        /// Sets both the readiness timeout of each attempt (attempts × 3000 ms) and the count shown
        /// in the log messages.
        /// </summary>
        private int _numberOfAttempts = 1;
        private ISplitClient? _splitClient;
        private bool _isInitialized;

        public SplitClientFactory(IFeatureFlagsConfiguration featureFlagsConfiguration, IExtendedLogger extendedLogger)
        {
            _featureFlagsConfiguration = featureFlagsConfiguration;
            _extendedLogger = extendedLogger;
            _lock = new object();
        }

        public ISplitClient Create()
        {
            Initialize();
            // Once Initialize returns without throwing, a client has been assigned.
            return _splitClient!;
        }

        private void Initialize()
        {
            // Fast path: once ready, callers skip the lock entirely.
            if(_isInitialized)
                return;
            
            lock(_lock)
            {
                // Checked again under the lock because another thread may have finished
                // initializing while this one waited.
                if(_isInitialized)
                    return;
                
                ConfigurationOptions options = this.ConfigureFeatureFlagsMode();

                // A client left by an initialization that failed is destroyed before it is
                // replaced, and the attempts are counted afresh.
                _splitClient?.Destroy();
                _numberOfAttempts = 1;
                var factory = new SplitFactory(_featureFlagsConfiguration.FeatureFlagsApiKey!, options);
                _splitClient = factory.Client();
                // With 3 retries, attempts wait 3000, 6000, 9000 and 12000 ms, with pauses of 200,
                // 400 and 600 ms between them. Failures 1 and 2 log warnings, failure 3 logs the
                // error, and a fourth failure is rethrown from Execute.
                Policy.Handle<Exception>()
                    .WaitAndRetry(_featureFlagsConfiguration.FeatureFlagsInitializationRetries, retryAttempt => TimeSpan.FromMilliseconds(200 * retryAttempt), (exception, _) =>
                    {
                        if(_numberOfAttempts == Convert.ToInt32(_featureFlagsConfiguration.FeatureFlagsInitializationRetries))
                        {
                            _extendedLogger.Error($"Failure initialize split.io after {_numberOfAttempts} {GetTryWord(_numberOfAttempts)}", exception, null);
                        }
                        else
                        {
                            _extendedLogger.Warning($"Failure initialize split.io after {_numberOfAttempts} {GetTryWord(_numberOfAttempts)}", null, null);
                        }

                        _numberOfAttempts++;
                    })
                    .Execute(() => { _splitClient.BlockUntilReady(_numberOfAttempts * 3000);});
                
                // Reached only when the client became ready; after a rethrown failure the flag
                // stays false, so the next Create tries again.
                _isInitialized = true;
            }
        }

        private static string GetTryWord(int numberOfTries)
        {
            return numberOfTries == 1 ? "try" : "tries";
        }

        /// <summary>
        /// Localhost mode applies when the strategy is not Splitio or the API key equals
        /// "localhost" in any letter case. That mode needs an existing local file and throws
        /// FileNotFoundException otherwise.
        /// </summary>
        internal ConfigurationOptions ConfigureFeatureFlagsMode()
        {
            var options = new ConfigurationOptions();
            if (_featureFlagsConfiguration.FeatureFlagsLocalProxyAddress != null)
            {
                // A configured proxy changes the endpoint in either mode, with "/api" appended.
                options.Endpoint = _featureFlagsConfiguration.FeatureFlagsLocalProxyAddress + "/api";
            }

            if (_featureFlagsConfiguration.FeatureFlagStrategy == FeatureFlagStrategy.Splitio && !_featureFlagsConfiguration.FeatureFlagsApiKey.Equals(LocalhostModeApiKey, StringComparison.OrdinalIgnoreCase)) return options;
            
            Ensure.NotNullOrEmpty(nameof(_featureFlagsConfiguration.FeatureFlagsLocalFileLocation), _featureFlagsConfiguration.FeatureFlagsLocalFileLocation!);
            
            if (!System.IO.File.Exists(_featureFlagsConfiguration.FeatureFlagsLocalFileLocation))
                throw new System.IO.FileNotFoundException($"Could not find Feature Flags configuration file for Localhost mode." +
                    $"\nLocation path : {_featureFlagsConfiguration.FeatureFlagsLocalFileLocation}");

            options.LocalhostFilePath = _featureFlagsConfiguration.FeatureFlagsLocalFileLocation;
            return options;
        }

        /// <summary>
        /// Takes the same lock as initialization, so a client cannot be destroyed while it is still
        /// being set up.
        /// </summary>
        public void Dispose()
        {
            lock(_lock)
            {
                _splitClient?.Destroy();

                _splitClient = null;
                _isInitialized = false;
            }
        }
    }
}
