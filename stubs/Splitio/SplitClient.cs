// Stand-in for the Split.io SDK (package Splitio, not served here): only what Peldera.FeatureFlags.Split calls.
// Api key "localhost" reads the legacy localhost split file ("flag treatment" lines, '#' comments);
// with any other key there is no Split service, so every flag answers "control" as the SDK does without data.
using Splitio.Services.Client.Interfaces;

namespace Splitio.Services.Client.Interfaces
{
    public interface ISplitClient
    {
        string GetTreatment(string key, string feature, Dictionary<string, object>? attributes = null);
        void BlockUntilReady(int blockMilisecondsUntilReady);
        void Destroy();
    }
}

namespace Splitio.Services.Client.Classes
{
    public class ConfigurationOptions
    {
        public string? Endpoint { get; set; }
        public string? LocalhostFilePath { get; set; }
    }

    public class SplitFactory
    {
        private readonly ISplitClient _client;

        public SplitFactory(string apiKey, ConfigurationOptions? options = null)
        {
            var treatments = new Dictionary<string, string>();
            if (apiKey == "localhost")
            {
                foreach (var line in File.ReadAllLines(options?.LocalhostFilePath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".split")))
                {
                    var parts = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 2 && !parts[0].StartsWith('#')) treatments[parts[0]] = parts[1];
                }
            }
            _client = new SplitClient(treatments);
        }

        public ISplitClient Client() => _client;
    }

    public class SplitClient : ISplitClient
    {
        private readonly Dictionary<string, string> _treatments;

        public SplitClient(Dictionary<string, string> treatments) => _treatments = treatments;

        public string GetTreatment(string key, string feature, Dictionary<string, object>? attributes = null) =>
            _treatments.GetValueOrDefault(feature, "control");

        public void BlockUntilReady(int blockMilisecondsUntilReady) { }

        public void Destroy() => _treatments.Clear();
    }
}
