// Stand-in for the Belvelio feature-flag gRPC client library (no .proto in the repo): a unary call
// "FeatureFlagService/EvaluateFlag" carrying the flag key and the evaluation context as JSON, answering the treatment.
using System.Text.Json;
using Grpc.Core;
using Peldera.FeatureFlags.Context;

namespace Peldera.FeatureFlags.CxFeatureFlags;

public static class FeatureFlagService
{
    public class FeatureFlagServiceClient : ClientBase<FeatureFlagServiceClient>
    {
        private static readonly Method<string, string> EvaluateFlagMethod = new(MethodType.Unary, nameof(FeatureFlagService), "EvaluateFlag", Marshallers.StringMarshaller, Marshallers.StringMarshaller);

        public FeatureFlagServiceClient(CallInvoker callInvoker) : base(callInvoker) { }

        protected FeatureFlagServiceClient(ClientBaseConfiguration configuration) : base(configuration) { }

        public string EvaluateFlag(string request) => CallInvoker.BlockingUnaryCall(EvaluateFlagMethod, null, new CallOptions(), request);

        protected override FeatureFlagServiceClient NewInstance(ClientBaseConfiguration configuration) => new(configuration);
    }
}

public class CxFeatureFlagsEvaluator : IContextFeatureFlagsEvaluator
{
    private readonly FeatureFlagService.FeatureFlagServiceClient _client;

    public CxFeatureFlagsEvaluator(FeatureFlagService.FeatureFlagServiceClient client) => _client = client;

    public string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context) =>
        _client.EvaluateFlag(JsonSerializer.Serialize(new { featureFlagKey, context }));
}
