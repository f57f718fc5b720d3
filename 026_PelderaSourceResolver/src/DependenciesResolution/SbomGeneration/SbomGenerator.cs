/*
 * Builds a CycloneDX 1.6 SBOM from manifest dependency resolution results and, optionally, from
 * binary files matched through a hash lookup service. GenerateSbom fetches binary components
 * first, throws if that lookup failed, then builds metadata, the component list and the dependency
 * graph from the same inputs. Components come from manifest libraries merged by purl across
 * manifests, binary libraries whose purl no manifest produced, and one file entry per manifest.
 * The dependency graph adds every new binary as a leaf and puts a root node named after the
 * project first. BuildPurl produces the shared key that all merging and deduplication rely on.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.DependenciesResolution.SbomGeneration.HashesClient;
using Peldera.SourceResolver.Exceptions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.DependenciesResolution.SbomGeneration;

public class SbomGenerator : ISbomGenerator
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;
    private readonly IHashesPublicClient _hashesPublicClient;

    public SbomGenerator(IExtendedLogger logger, IScanArgumentsProvider scanArgumentsProvider,
        IHashesPublicClient hashesPublicClient)
    {
        _logger = logger;
        _hashesPublicClient = hashesPublicClient;
        // Scan arguments are read once here and reused by every call, so each flag and name below
        // comes from this single snapshot.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public async Task<SbomResult> GenerateSbom(
        IReadOnlyCollection<DependencyResolutionResult> dependencyResolutionResults,
        IReadOnlyCollection<FileMetadata> binaryFiles, Guid scanId)
    {
        // Starts as an empty list, so when binaries are skipped the later steps see no binary
        // components instead of null.
        var generatedBinaryComponents = new List<SbomComponent>();
        if (!_scanArguments.SbomPackagesOnly && binaryFiles.Count > 0)
        {
            generatedBinaryComponents = await GenerateBinarySbomComponents(binaryFiles, scanId);
        }

        // Null only comes from GenerateBinarySbomComponents catching an exception; an empty or
        // null service result yields an empty list and does not throw.
        if (generatedBinaryComponents is null)
        {
            throw new SbomFingerprintResolutionException(
                "Could not generate Sbom due to failure in resolving binary fingerprints.");
        }

        var sbomMetadata = GenerateSbomMetadata();
        var sbomComponents =
            GenerateSbomComponents(dependencyResolutionResults, generatedBinaryComponents);
        var sbomDependencies =
            GenerateSbomDependencies(dependencyResolutionResults, generatedBinaryComponents);

        // A fresh GUID makes the serial number differ on every call, even for identical input,
        // while Version stays at 1.
        return new SbomResult
        {
            BomFormat = "CycloneDX",
            SpecVersion = "1.6",
            SerialNumber = $"urn:uuid:{Guid.NewGuid()}",
            Version = 1,
            Metadata = sbomMetadata,
            Components = sbomComponents,
            Dependencies = sbomDependencies
        };
    }

    private SbomMetadata GenerateSbomMetadata()
    {
        // Formatted with the invariant culture to second precision; the literal Z suffix is
        // accurate because the time is taken from UtcNow.
        var timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
        var tools = new SbomTools
            { Components = [new() { Name = "SCA Resolver", Version = _scanArguments.ScaResolverVersion, Type = "application" }] };
        // The project name is used as both name and bom-ref, matching the Ref of the root node
        // built in GenerateSbomDependencies.
        var component = new SbomMetadataComponent
        {
            Name = _scanArguments.ProjectName,
            BomRef = _scanArguments.ProjectName,
            Type = "application"
        };
        return new SbomMetadata() { Timestamp = timestamp, Tools = tools, Component = component };
    }

    private List<SbomComponent> GenerateSbomComponents(
        IReadOnlyCollection<DependencyResolutionResult> dependencyResolutionResults,
        IReadOnlyCollection<SbomComponent> binaryComponents)
    {
        var components = new List<SbomComponent>();
        var manifestDependencies = new Dictionary<string, MergedManifestDependency>();

        // With SbomBinariesOnly set, no manifest file or library components are built, and only
        // binary components reach the result.
        if (!_scanArguments.SbomBinariesOnly)
        {
            foreach (var resolutionResult in dependencyResolutionResults)
            {
                components.Add(BuildManifestFileComponent(resolutionResult));
                foreach (var resolvedDependency in resolutionResult.GetDependencies())
                {
                    var purl = BuildPurl(resolvedDependency.ResolvingModuleType.ToString(),
                        resolvedDependency.Id.Name,
                        resolvedDependency.Id.Version);
                    MergeManifestDependency(manifestDependencies, purl, resolvedDependency,
                        resolutionResult.PackageManagerFile);
                }
            }
        }

        // Yields one library component per distinct purl, however many manifests listed it.
        var manifestComponents = manifestDependencies.Values.Select(BuildManifestSbomComponent).ToList();

        var uniqueBinaryComponents = ConcatDuplicateBinaries(binaryComponents, manifestComponents);

        // The output order is manifest libraries, then binary libraries, then manifest file
        // components.
        return manifestComponents.Concat(uniqueBinaryComponents).Concat(components).ToList();
    }

    private IEnumerable<SbomComponent> ConcatDuplicateBinaries(IReadOnlyCollection<SbomComponent> binaryComponents,
        List<SbomComponent> manifestComponents)
    {
        // Manifest purls take priority: a binary match with the same purl is dropped entirely,
        // including its file evidence.
        var manifestPurls = manifestComponents.Select(c => c.Purl).ToHashSet();
        var uniqueBinaryComponentsList = binaryComponents.Where(b => !manifestPurls.Contains(b.Purl)).ToList();

        var uniqueBinaryComponents = new Dictionary<string, SbomComponent>();
        foreach (var component in uniqueBinaryComponentsList)
        {
            // Binary matches sharing a purl collapse into the first one seen, which keeps its name
            // and version and gains the later match's files as methods.
            if (uniqueBinaryComponents.TryGetValue(component.Purl, out var existing))
            {
                // Every file of the later duplicate is added, as it may list several.
                foreach (var value in component.Evidence.Identity.First().Methods.Select(m => m.Value))
                    existing.Evidence.Identity.First().Methods
                        .Add(new SbomMethod
                        {
                            Technique = "hash-comparison",
                            Confidence = 1,
                            Value = value
                        }); // Keep track of all generating files for this purl
            }
            else
            {
                uniqueBinaryComponents.Add(component.Purl, component);
            }
        }

        return uniqueBinaryComponents.Values;
    }

    private static SbomComponent BuildManifestFileComponent(DependencyResolutionResult resolutionResult)
    {
        // The file component has no purl or evidence, so it never takes part in purl merging, and
        // it does not appear in the dependency graph.
        var fileComponent = new SbomComponent
        {
            BomRef = $"manifest:{resolutionResult.PackageManagerFile}",
            Type = "file",
            Name = resolutionResult.PackageManagerFile,
            Version = null,
            Purl = null,
            Properties = [],
            Evidence = null
        };

        // Records the resolver status by its enum name on the manifest's file component.
        var sbomProperty =
            BuildSbomProperty("belvelio:dependencyResolverStatus",
                resolutionResult.DependencyResolverStatus.ToString());
        fileComponent.Properties.Add(sbomProperty);
        return fileComponent;
    }

    private static void MergeManifestDependency(Dictionary<string, MergedManifestDependency> accumulator, string purl,
        ResolvedDependency resolvedDependency, string packageManagerFile)
    {
        // Flags are combined with AND, so a package counts as development, plugin or test only if
        // every manifest listing it says so; development in one and not in another gives false.
        // Paths go into a set, so a manifest listed twice is kept once.
        if (accumulator.TryGetValue(purl, out var existing))
        {
            existing.IsDevelopmentDependency &= resolvedDependency.IsDevelopment;
            existing.IsPluginDependency &= resolvedDependency.IsPluginDependency;
            existing.IsTestDependency &= resolvedDependency.IsTestDependency;
            existing.RelativeFilePaths.Add(packageManagerFile);
            return;
        }

        // The first occurrence seeds the flags that later occurrences can only clear.
        var mergedDependency = new MergedManifestDependency
        {
            Name = resolvedDependency.Id.Name,
            Version = resolvedDependency.Id.Version,
            ResolvingModuleType = resolvedDependency.ResolvingModuleType.ToString(),
            IsDevelopmentDependency = resolvedDependency.IsDevelopment,
            IsPluginDependency = resolvedDependency.IsPluginDependency,
            IsTestDependency = resolvedDependency.IsTestDependency,
            RelativeFilePaths = [packageManagerFile]
        };
        accumulator.Add(purl, mergedDependency);
    }

    private SbomComponent BuildManifestSbomComponent(MergedManifestDependency dependency)
    {
        // Rebuilt from the stored fields with the same inputs as the dictionary key, so it equals
        // that key.
        var purl = BuildPurl(dependency.ResolvingModuleType, dependency.Name, dependency.Version);
        var component = new SbomComponent
        {
            BomRef = purl,
            Type = "library",
            Name = dependency.Name,
            Version = dependency.Version,
            Purl = purl,
            Properties = [],
            Evidence = BuildSbomEvidence("manifest-analysis", dependency.RelativeFilePaths)
        };

        // Booleans are written as lowercase "true" or "false".
        component.Properties.Add(BuildSbomProperty("belvelio:isDevelopment",
            dependency.IsDevelopmentDependency.ToString().ToLower()));
        component.Properties.Add(BuildSbomProperty("belvelio:isPluginDependency",
            dependency.IsPluginDependency.ToString().ToLower()));
        component.Properties.Add(BuildSbomProperty("belvelio:isTestDependency",
            dependency.IsTestDependency.ToString().ToLower()));

        return component;
    }

    private async Task<List<SbomComponent>> GenerateBinarySbomComponents(
        IReadOnlyCollection<FileMetadata> binaryFiles, Guid scanId)
    {
        try
        {
            var results = await _hashesPublicClient.GetPackagesInformationViaHashesApi(binaryFiles, scanId);
            var components = new List<SbomComponent>();

            // A null response counts as no matches, not as a failure, so the SBOM is still
            // produced.
            if (results is null)
            {
                return [];
            }

            foreach (var result in results)
            {
                // Matches with an unparseable package id become null and are filtered out here,
                // which makes the null-forgiving operator below hold.
                var resultComponents = result.PackageMatches.Select(BuildBinarySbomComponent)
                    .Where(component => component is not null).ToList();
                components.AddRange(resultComponents!);
            }

            return components;
        }
        catch (Exception)
        {
            _logger.Warning("Failed call to hash matching service.");
            return null;
        }
    }

    private SbomComponent? BuildBinarySbomComponent(PackageFingerprintsMatchDto binary)
    {
        var splitPackageId = binary.PackageId.Split("#-#");
        if (splitPackageId.Length != 3)
        {
            _logger.Warning("Unexpected package id format from hash matching service: " +
                            binary.PackageId + ". Expected format is 'type#-#name#-#version'.");
            return null;
        }

        var componentType = splitPackageId[0]; // nuget, maven, npm, etc.
        var componentName = splitPackageId[1]; // Newtonsoft
        var componentVersion = splitPackageId[2]; // 13.8.3.0
        var purl = BuildPurl(componentType, componentName, componentVersion);

        // Duplicate paths within one match collapse here, so each file yields one evidence method.
        var relativePaths = binary.FilesMetadata.Select(fm => fm.RelativePath).ToHashSet();

        return new SbomComponent
        {
            BomRef = purl,
            Type = "library",
            Name = componentName,
            Version = componentVersion,
            Purl = purl,
            Properties = [],
            Evidence = BuildSbomEvidence("hash-comparison", relativePaths)
        };
    }


    private List<SbomDependency> GenerateSbomDependencies(
        IReadOnlyCollection<DependencyResolutionResult> dependencyResolutionResults,
        IReadOnlyCollection<SbomComponent> binaryComponents)
    {
        var dependencies = new List<SbomDependency>();
        var seenRefs = new HashSet<string>();
        var directDependencies = new HashSet<string>();

        // Flattens the dependencies of all resolution results into one sequence, so a purl listed
        // by several manifests is visited once per listing.
        foreach (var resolvedDependency in dependencyResolutionResults.SelectMany(result =>
                     result.GetDependencies()))
        {
            var dependency = BuildSbomDependency(resolvedDependency);
            // Only the first node for a purl is kept, so a later occurrence with different
            // children adds no edges, though its IsDirect flag still counts below.
            if (seenRefs.Add(dependency.Ref))
            {
                dependencies.Add(dependency);
            }

            // A package that is direct in any manifest becomes a child of the root node.
            if (resolvedDependency.IsDirect)
            {
                directDependencies.Add(dependency.Ref);
            }
        }

        foreach (var binaryComponent in binaryComponents)
        {
            // Receives the raw binary list, so this set removes both binaries already present as
            // manifest nodes and repeated binary purls. Each new binary becomes a direct root
            // child with no edges.
            if (!seenRefs.Add(binaryComponent.Purl))
            {
                continue;
            }

            directDependencies.Add(binaryComponent.Purl);

            dependencies.Add(new SbomDependency
            {
                Ref = binaryComponent.Purl,
                DependsOn = []
            });
        }

        // The root Ref is the project name, matching the metadata component's bom-ref.
        var rootDependency = BuildRootSbomDependency(_scanArguments.ProjectName, [.. directDependencies]);

        // Inserting at index 0 places the root node ahead of all package nodes.
        dependencies.Insert(0, rootDependency);
        return dependencies;
    }

    private static SbomEvidence BuildSbomEvidence(string technique, HashSet<string> relativePaths)
    {
        // Every evidence method gets the same technique and confidence 1, one per relative path in
        // the set.
        var methods = relativePaths.Select(relativePath => new SbomMethod
        {
            Technique = technique,
            Confidence = 1,
            Value = relativePath
        }).ToList();

        return new SbomEvidence
        {
            Identity =
            [
                new SbomIdentity
                {
                    Field = "purl",
                    Methods = methods
                }
            ]
        };
    }

    private static SbomDependency BuildSbomDependency(ResolvedDependency dependency)
    {
        var ref_ = BuildPurl(dependency.ResolvingModuleType.ToString(), dependency.Id.Name,
            dependency.Id.Version);
        // Child purls reuse the parent's module type, since each child contributes only its name
        // and version.
        var children = dependency.GetChildren().Select(child => BuildPurl(dependency.ResolvingModuleType.ToString(),
            child.Name, child.Version)).ToList();
        return new SbomDependency
        {
            Ref = ref_,
            DependsOn = children
        };
    }

    /// <summary>
    /// Despite its name, rootDirectory receives the project name from GenerateSbomDependencies.
    /// </summary>
    private SbomDependency BuildRootSbomDependency(string rootDirectory, List<string> children)
    {
        return new SbomDependency
        {
            Ref = rootDirectory,
            DependsOn = children
        };
    }

    private static SbomProperty BuildSbomProperty(string name, string value) => new() { Name = name, Value = value };

    private static string BuildPurl(string resolvingModuleType, string name, string version) =>
        $"pkg:{resolvingModuleType.ToLower()}/{name}@{version}";
}
