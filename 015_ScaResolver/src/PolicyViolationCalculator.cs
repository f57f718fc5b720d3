/*
 * Decides whether a build should fail: it does when any policy is violated and its actions ask to
 * break the build.
 */
using ScaAppClient.ServiceClients.PolicyManagement.DTO;

namespace ScaResolver;

public static class PolicyViolationCalculator
{
    public static bool ShouldBreakBuild(IEnumerable<PolicyDto> policies)
    {
        // An empty list gives false.
        return policies.Any(BreaksBuild);
    }

    /// <summary>
    /// A null Actions counts as not breaking the build.
    /// </summary>
    public static bool BreaksBuild(PolicyDto policy) => policy.IsViolated && (policy.Actions?.BreakBuild ?? false);
}
