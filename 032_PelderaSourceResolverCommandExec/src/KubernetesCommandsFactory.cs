/*
 * Builds kubectl exec command text that runs a command through bash -c in one container of a pod,
 * adding a namespace flag when one is given.
 */
using Peldera.SourceResolver.CommandExecution.Abstractions;
namespace Peldera.SourceResolver.CommandExecution.Kubernetes;

public sealed class KubernetesCommandsFactory : IContainerCommandsFactory
{
    public string CreateExecuteCommand(string containerNamespace, string mainContainerName, string containerName, string commandToExecute)
    {
        // A null, empty or whitespace namespace omits -n, so kubectl falls back to its current
        // namespace.
        if (!string.IsNullOrWhiteSpace(containerNamespace))
        {
            return $"kubectl exec -n {containerNamespace} {mainContainerName} -c {containerName} -- bash -c {commandToExecute.WrapWithSingleQuotes()}";
        }
        return $"kubectl exec {mainContainerName} -c {containerName} -- bash -c {commandToExecute.WrapWithSingleQuotes()}";
    }
}
