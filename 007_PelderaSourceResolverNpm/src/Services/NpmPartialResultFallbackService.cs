/*
 * Builds partial npm results from package.json alone, without running npm, for use after full
 * resolution has failed. Production entries are added before devDependencies. Each one becomes a
 * direct dependency with a fresh id, the declared range as its version, and no children. The
 * options and command provider are not used.
 */
using Newtonsoft.Json.Linq;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;

namespace Peldera.SourceResolver.Npm.Services;

/// <summary>
/// When npm cannot give the tree, the manifest's own dependencies and devDependencies stand in,
/// as direct packages with the versions they declare and no children.
/// </summary>
public sealed class NpmPartialResultFallbackService : INpmService
{
    private readonly IJsonFileParser _jsonFileParser;
    private readonly IFileSystem _fileSystem;

    public NpmPartialResultFallbackService(IJsonFileParser jsonFileParser, IFileSystem fileSystem)
    {
        _jsonFileParser = jsonFileParser;
        _fileSystem = fileSystem;
    }

    public Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService, string workingDirectory,
        NpmResolveOptions resolveOptions, INpmCommandProvider commandProvider)
    {
        var manifest = _jsonFileParser.Parse<JObject>(_fileSystem.Path.Combine(workingDirectory, "package.json"));
        // false comes first, so dependencies are added before devDependencies, and the loop value
        // becomes each entry's development flag.
        foreach (var isDevelopment in new[] { false, true })
        {
            // A missing manifest, or a section that is not an object, yields an empty object, so
            // nothing is added. A package named in both sections is added once for each section.
            foreach (var (name, version) in manifest?[isDevelopment ? "devDependencies" : "dependencies"] as JObject ?? new JObject())
                dependencyResolutionService.AddDependency(new ResolvedDependencyV2(Guid.NewGuid(), name, (string?)version, true, isDevelopment, ResolvingModuleType.Npm));
        }

        return Task.CompletedTask;
    }
}
