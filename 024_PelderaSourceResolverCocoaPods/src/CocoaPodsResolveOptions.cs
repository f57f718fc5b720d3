/*
 * Per-manifest options for the CocoaPods resolver, tagged with DependencyType.CocoaPods and the
 * resolver's registration name; an empty LockFile makes the resolver generate Podfile.lock with
 * the pod tool.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsResolveOptions : ResolveOptions 
{
    public string ManifestFile { get; }
    public string LockFile { get; }
    public CocoaPodsResolveOptions(string manifestFile, string lockFile) : base(DependencyType.CocoaPods,  nameof(CocoaPodsDependencyResolver))
    {
        ManifestFile = manifestFile;
        LockFile = lockFile;
    }
}
