using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;

/// <summary>
/// Each environment's image is the configured "&lt;image name&gt;Image" entry (Npm:7 reads NpmImage,
/// GradleJdk17:17 GradleJdk17Image); its CA certificate is the cert manager's Java one for Gradle,
/// the OpenSSL one otherwise, and none when the cert manager is off.
/// </summary>
public sealed class ExecutionEnvironmentDataProvider : IExecutionEnvironmentDataProvider
{
    private readonly IPackageManagerImagesConfiguration _images;
    private readonly IContainerConfig _containerConfig;

    public ExecutionEnvironmentDataProvider(IPackageManagerImagesConfiguration images, IContainerConfig containerConfig)
    {
        _images = images;
        _containerConfig = containerConfig;
    }

    public string GetPackageManagerImage(ExecutionEnvironment executionEnvironment) =>
        typeof(IPackageManagerImagesConfiguration).GetProperty(executionEnvironment.GetImage().type + "Image")?.GetValue(_images) as string
        ?? string.Empty;

    public Certificate GetCaCertificate(ExecutionEnvironment executionEnvironment)
    {
        var (mountPath, certName) = executionEnvironment.Key == "GRADLE"
            ? ("/etc/ssl/certs/java", _containerConfig.CertManagerJavaCertName)
            : ("/etc/ssl/certs", _containerConfig.CertManagerOpenSslCertName);
        return _containerConfig.CertManagerEnabled && !string.IsNullOrEmpty(certName) ? new Certificate(mountPath, certName) : Certificate.Empty;
    }
}
