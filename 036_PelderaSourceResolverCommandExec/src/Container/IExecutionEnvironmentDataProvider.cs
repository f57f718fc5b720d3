/*
 * Looks up the package-manager image and the CA certificate for an execution environment.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Container;

public interface IExecutionEnvironmentDataProvider
{
    string GetPackageManagerImage(ExecutionEnvironment executionEnvironment);
    Certificate GetCaCertificate(ExecutionEnvironment executionEnvironment);
}

/// <summary>A CA certificate file mounted into a container at MountPath/CertName.</summary>
public sealed record Certificate(string MountPath, string CertName)
{
    /// <summary>
    /// One shared instance with both parts empty; being a record, it equals any Certificate built
    /// from two empty strings.
    /// </summary>
    public static readonly Certificate Empty = new(string.Empty, string.Empty);
}
