namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;

/// <summary>
/// The running resolver's own release, namespace, image and service account, read once from
/// environment variables named as the properties; unset ones are empty.
/// </summary>
public static class ContainerInitializer
{
    public static string ReleaseName { get; } = Read(nameof(ReleaseName));
    public static string Namespace { get; } = Read(nameof(Namespace));
    public static string Image { get; } = Read(nameof(Image));
    public static string ServiceAccount { get; } = Read(nameof(ServiceAccount));
    public static string ServiceAccountName { get; } = Read(nameof(ServiceAccountName));
    public static string Name { get; } = Read(nameof(Name));
    public static string PackageManagersPodName { get; set; } = string.Empty;

    private static string Read(string name) => Environment.GetEnvironmentVariable(name) ?? string.Empty;
}
