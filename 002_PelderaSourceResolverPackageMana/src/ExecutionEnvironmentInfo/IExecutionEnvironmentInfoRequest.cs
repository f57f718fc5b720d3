using MediatR;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;

/// <summary>
/// Asks for the tool versions of an execution environment to be recorded.
/// </summary>
public interface IExecutionEnvironmentInfoRequest : IRequest
{
    ExecutionEnvironment ExecutionEnvironment { get; }
}
