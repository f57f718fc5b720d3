namespace Peldera.SourceResolver.ScaResolver.ManifestFiles;

/// <summary>
/// A file a scan stored (manifests and the signature file), with its content, as sent with the scan.
/// </summary>
public sealed record ManifestFile(string RelativePath, string Content);

/// <summary>
/// The files the scans of this process stored, each path once.
/// </summary>
public interface IManifestFilesContextProvider
{
    void AddManifest(ManifestFile manifest);
    IReadOnlyCollection<ManifestFile> GetManifests();
}
