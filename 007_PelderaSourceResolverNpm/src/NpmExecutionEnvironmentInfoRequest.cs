/*
 * MediatR request naming the execution environment whose information is wanted; it carries no
 * other data and the value is fixed at construction.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using MediatR;

namespace Peldera.SourceResolver.Npm;

[ExcludeFromCodeCoverage]
public sealed class NpmExecutionEnvironmentInfoRequest : IRequest, IExecutionEnvironmentInfoRequest
{
    public ExecutionEnvironment ExecutionEnvironment { get; }

    public NpmExecutionEnvironmentInfoRequest(ExecutionEnvironment executionEnvironment)
    {
        ExecutionEnvironment = executionEnvironment;
    }
}
