/*
 * Holds Kubernetes settings with defaults: an empty image pull secret, four minimum nodes, and a
 * shared volume claim name that defaults to shared-scans rather than to an empty string.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.SandboxManagement.Kubernetes
{
    public interface IKubernetesConfiguration
    {
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string ImagePullSecret { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = 4)]
        int MinimumNodes { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "shared-scans")]
        string SharedVolumeClaimName { get; }
    }
}
