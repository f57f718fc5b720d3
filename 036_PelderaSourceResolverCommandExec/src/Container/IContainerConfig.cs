namespace Peldera.SourceResolver.CommandExecution.Container;

/// <summary>Where sandboxes run (Kubernetes or Docker) and how their containers are set up.</summary>
public interface IContainerConfig
{
    bool IsKubernetes { get; }
    string PackageManagersNamespace { get; }
    string DockerGroupId { get; }
    string SourceResolverEcr { get; }
    bool CertManagerEnabled { get; }
    string CertManagerConfigMapName { get; }
    string CertManagerOpenSslKeyName { get; }
    string CertManagerOpenSslCertName { get; }
    string CertManagerJavaKeyName { get; }
    string CertManagerJavaCertName { get; }
}
