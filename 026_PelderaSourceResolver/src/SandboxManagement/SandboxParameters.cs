/*
 * Scan context handed to the sandbox in compressed form. SandboxCreator fills PackageManagersCount
 * and ExecutionEnvironments before serializing, and InternalExecutionId must be supplied when the
 * object is created.
 */
using Peldera.MicroserviceCommunication;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.SandboxManagement;

public sealed class SandboxParameters
{
    public ScanArguments ScanArguments { get; init; }
    public required string InternalExecutionId { get; init; }
    public bool UsingSandbox { get; set; }
    public int PackageManagersCount { get; set; }
    public ICollection<string> ExecutionEnvironments { get; set; } = new List<string>();
    public RequestContext RequestContext { get; init; }
}
