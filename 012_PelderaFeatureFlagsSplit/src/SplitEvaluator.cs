/*
 * Evaluates a feature flag through the factory's client, passing the context key and attributes,
 * and returns the treatment string from Split.
 */
using System.Collections.Generic;
using System.Linq;
using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Context;
using Splitio.Services.Client.Interfaces;

namespace Peldera.FeatureFlags.Split
{
    public class SplitEvaluator : IContextFeatureFlagsEvaluator
    {
        private readonly ISplitClientFactory _splitClientFactory;

        public SplitEvaluator(ISplitClientFactory splitClientFactory)
        {
            _splitClientFactory = splitClientFactory;
        }

        public string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context)
        {
            // The first call may block while the factory initializes the client and waits for it
            // to become ready.
            ISplitClient splitClient = _splitClientFactory.Create();
            // Attributes are copied into a new dictionary for each evaluation.
            var attributes = context.Attributes.Select(p => new KeyValuePair<string, object>(p.Key, p.Value)).ToDictionary();
            return splitClient.GetTreatment(context.Key, featureFlagKey, attributes);
        }
    }
}
