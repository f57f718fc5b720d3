/*
 * Reads a lock file as YAML and reports each package that has a usable version as a dependency.
 * ResolveDependencies only wraps the work in an execution-time measurement. Resolve sets the
 * status, file and module type on the shared resolution service, adds one dependency per package,
 * and then asks that service to end resolution and return its results. An SDK package locked at
 * 0.0.0 takes its version from the sdks constraints instead. A failure while reading or parsing
 * marks the resolution as failed, but the method still returns whatever the service holds.
 */
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Pub.Models;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Peldera.SourceResolver.Pub;

public sealed class PubDependencyResolver : IDependencyResolver
{
    private readonly IFileSystem _fileSystem;
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly Logging.Abstractions.Interfaces.IExtendedLogger _logger;

    public PubDependencyResolver(
        IFileSystem fileSystem,
        IDependencyResolutionService dependencyResolutionService,
        IExecutionTimeCollector executionTimeCollector,
        Logging.Abstractions.Interfaces.IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _dependencyResolutionService = dependencyResolutionService;
        _executionTimeCollector = executionTimeCollector;
        _logger = logger;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            nameof(ResolvingModuleType.Pub));
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        // Options of any other type mean another resolver owns this file, so an empty result is
        // returned without touching the service.
        if (resolveOptions is not PubResolveOptions)
        {
            _logger.Debug($"{relativeFilePath} should not be resolved by {nameof(PubDependencyResolver)}");
            return Array.Empty<DependencyResolutionResult>();
        }

        try
        {
            // The status starts as full results and is replaced only by the outer catch; skipping
            // one SDK package leaves it unchanged.
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
            _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
            _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Pub);

            var fullName = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
            var content = await _fileSystem.File.ReadAllTextAsync(fullName);
            var lockFile = DeserializeYamlToLockFile(content);

            // A lock file without a packages key leaves Packages null, so this loop throws and
            // control falls to the outer catch.
            foreach (var (name, depModel) in lockFile.Packages)
            {
                var version = depModel.Version;
                // For a package with version 0.0.0 and source sdk, the version is looked up in
                // sdks under the name taken from the package's description.
                if (version == "0.0.0" && depModel.Source == "sdk")
                {
                    try
                    {
                        version = ParseSdkVersion(lockFile, depModel);
                    }
                    catch (Exception e)
                    {
                        // Only this package is skipped and the loop goes on; the overall status
                        // stays at full results.
                        _logger.Warning($"Could not find SDK: {relativeFilePath}", e);
                        continue;
                    }
                }

                // An empty version, such as one from an SDK constraint with neither ^ nor >=, is
                // dropped instead of being reported.
                if (!string.IsNullOrWhiteSpace(version))
                {
                    _dependencyResolutionService.AddDependency(MapToDependency(name, version));
                }
            }
        }
        catch (Exception e)
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedResolution);
            _logger.Warning($"Could not resolve file: {relativeFilePath}", e);
        }

        // The service is ended even after an exception, so dependencies added before the failure
        // are still returned.
        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    /// <summary>
    /// Turns an SDK constraint into a plain version. For '^3.2.0' it drops the first character and
    /// gives 3.2.0. For '&gt;=2.17.0 &lt;4.0.0' it drops the first two characters and keeps the
    /// leading digits and dots, giving 2.17.0. Both branches expect the operator at the start, and
    /// a constraint with neither operator gives an empty string.
    /// </summary>
    private static string ParseSdkVersion(PubModel lockFile, DepModel depModel)
    {
        // This throws when sdks has no entry under the description name, and the caller catches
        // that and skips the package.
        var constraint = lockFile.Sdks[depModel.Name];
        var version = string.Empty;
        if (constraint.Contains('^'))
        {
            version = constraint[1..];
        }

        if (constraint.Contains(">="))
        {
            constraint = constraint[2..];
            version = constraint.TakeWhile(cr => char.IsDigit(cr) || cr == '.').Aggregate(version, (current, cr) => $"{current}{cr}");
        }

        return version;
    }

    /// <summary>
    /// Each call creates a new Guid, so a package that is mapped twice gets two different
    /// identifiers.
    /// </summary>
    private static ResolvedDependencyV2 MapToDependency(string name, string version)
    {
        return new ResolvedDependencyV2(
            Guid.NewGuid(),
            name,
            version,
            true,
            false,
            ResolvingModuleType.Pub);
    }

    /// <summary>
    /// A new deserializer is built on each call, and unmatched keys are ignored, so only packages,
    /// sdks and the aliased entry fields are filled.
    /// </summary>
    private static PubModel DeserializeYamlToLockFile(string input)
    {
        var deserializer = new DeserializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance)
            .IgnoreUnmatchedProperties()
            .Build();
        return deserializer.Deserialize<PubModel>(input);
    }
}
