/*
 * Resolves the dependencies of one manifest file, either by running a real resolver or by
 * returning a ready-made status result. ResolveDependenciesConfig first skips ignored or test
 * manifests. ResolveDependenciesForFile then looks up a resolver registered in Autofac under the
 * configured name and runs it against the project directory. A missing resolver, an execution
 * environment barred in FedRAMP mode, or an exception each ends in a single result that carries a
 * status instead of dependencies. Only the FedRAMP path goes through the shared
 * IDependencyResolutionService, whose calls must run in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Autofac;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Interfaces.DependenciesResolution;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.DependenciesResolution;

public sealed class DependencyResolvingService : IDependencyResolvingService
{
    // "test" that begins a word of the path, as in "test/", "tests/", "requirements-test.txt" or
    // "UnitTests/", and not the letters inside a longer word such as "latest" or "contest".
    private static readonly Regex TestManifestPathRegex = new("(?<![A-Za-z])[Tt][Ee][Ss][Tt]|(?<=[a-z])Test", RegexOptions.Compiled);

    private readonly IProjectContext _context;
    private readonly IExtendedLogger _logger;
    private readonly IComponentContext _componentContext;
    private readonly IFileSystem _fileSystem;
    private readonly IScanArguments _scanArguments;
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
    private readonly IDependencyResolutionService _dependencyResolutionService;

    public DependencyResolvingService(IProjectContextProvider projectContextProvider,
        IExtendedLogger logger,
        IComponentContext componentContext,
        IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem,
        ISourceResolverConfiguration sourceResolverConfiguration, IDependencyResolutionService dependencyResolutionService)
    {
        _logger = logger;
        _componentContext = componentContext;
        _fileSystem = fileSystem;
        _sourceResolverConfiguration = sourceResolverConfiguration;
        _dependencyResolutionService = dependencyResolutionService;
        // Project context and scan arguments are read once here and kept for the life of the
        // service, so ResolveDependenciesConfig uses the values seen at construction.
        _context = projectContextProvider.GetProjectContext();
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public async Task<PackageManagerResolutionResults> ResolveDependenciesConfig(ManifestResolvingConfiguration config)
    {
        // A test manifest, such as "test/pom.xml" but not "contest/pom.xml", is skipped when
        // IgnoreTestDependencies is set. Explicitly ignored manifests are skipped regardless of
        // that flag.
        if (config.IsIgnored || (IsTestManifest(config.ManifestFileRelativePath) && _scanArguments.IgnoreTestDependencies))
        {
            // A skipped manifest produces one FiltersDependencies result, and no resolver is
            // looked up for it.
            return new PackageManagerResolutionResults(GetUserExcludedResult(config).ToArray());
        }

        // The manifest path in config is relative, and it is resolved against the project path
        // from the context.
        var packageManagerResolutionResults = await ResolveDependenciesForFile(config, _context.ProjectPath);

        return new PackageManagerResolutionResults(packageManagerResolutionResults);
    }

    internal static bool IsTestManifest(string manifestFileRelativePath) => TestManifestPathRegex.IsMatch(manifestFileRelativePath);

    private IDependencyResolver? GetMatchingDependencyResolver(ManifestResolvingConfiguration config)
    {
        // The resolver is looked up by the name in ResolveOptions.DependencyResolver. If Autofac
        // has no registration under that name, null is returned and reported as a missing environment.
        return _componentContext.ResolveOptionalNamed<IDependencyResolver>(config.ResolveOptions.DependencyResolver);
    }

    private async Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesForFile(ManifestResolvingConfiguration config, string baseDirectory)
    {
        // These checks run before the try block, so a null config, a blank directory or a missing
        // directory is not turned into a FailedResolution result the way resolver errors are.
        Ensure.NotNull(nameof(config), config);
        Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
        Ensure.That("Directory doesn't exist", _fileSystem.Directory.Exists(baseDirectory));
        try
        {
            var dependencyResolver = GetMatchingDependencyResolver(config);
            if (dependencyResolver == null)
            {
                // A missing resolver is not treated as an error: the result's status names the
                // absent environment through AbsentResolverTypeToStatus.
                return GetPmNotAvailableResult(config).ToArray();
            }

            if (_sourceResolverConfiguration.IsFedrampEnvironment)
            {
                var executionEnvironment = config.ResolveOptions.ExecutionEnvironment;
                // The property pattern matches only a non-null environment whose
                // IsAllowedInFedRamp is false, so a null ExecutionEnvironment falls through and
                // resolution proceeds.
                if (executionEnvironment is {IsAllowedInFedRamp: false})
                {
                    _logger.PackageManagerIncompatibleResolutionEnvironment(
                        config.ResolveOptions.ExecutionEnvironment.Env,
                        config.ManifestFileRelativePath);

                    return EndDependencyResolutionIfEnvironmentIsNotFedRampCompatible(config);
                }
            }

            // Control reaches this call when not in FedRAMP mode, or when the environment is
            // allowed or null.
            return await dependencyResolver.ResolveDependencies(baseDirectory,
                config.ManifestFileRelativePath,
                config.ResolveOptions);
        }
        catch (Exception e)
        {
            // Any exception from the lookup or the resolver is logged and returned as one
            // FailedResolution result whose Message is the exception text, so a single bad
            // manifest does not abort the caller.
            _logger.Error($"ResolveDependenciesForFile Failed for ResolveDependencies on {config.ManifestFileRelativePath}", e);
            return GetFailedResult(config, e).ToArray();
        }
    }

    private IEnumerable<DependencyResolutionResult> EndDependencyResolutionIfEnvironmentIsNotFedRampCompatible(
        ManifestResolvingConfiguration config)
    {
        // The calls follow a fixed order on the shared service: reset, then set the manifest path,
        // the module type and the FedrampUnsupportedEnvironment status, and finally
        // EndDependencyResolution builds the result from what was set.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(config.ManifestFileRelativePath);
        _dependencyResolutionService.SetResolvingModuleType(config.ResolveOptions.DependencyType.DependencyTypeToResolvingModuleType());
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FedrampUnsupportedEnvironment);
        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    private DependencyResolutionResult GetUserExcludedResult(ManifestResolvingConfiguration config)
    {
        // The result is built without dependencies, and FiltersDependencies marks that the
        // manifest was left out, either by an explicit ignore or by the test-manifest rule.
        return new DependencyResolutionResult(null)
        {
            PackageManagerFile = config.ManifestFileRelativePath,
            DependencyResolverStatus = DependencyResolverStatus.FiltersDependencies,
            ResolvingModuleType = config.ResolveOptions.DependencyType.DependencyTypeToResolvingModuleType()
        };
    }

    private DependencyResolutionResult GetPmNotAvailableResult(ManifestResolvingConfiguration config)
    {
        return new DependencyResolutionResult(null)
        {
            PackageManagerFile = config.ManifestFileRelativePath,
            ResolvingModuleType = config.ResolveOptions.DependencyType.DependencyTypeToResolvingModuleType(),
            DependencyResolverStatus = AbsentResolverTypeToStatus(config.ResolveOptions.DependencyType)
        };
    }

    private DependencyResolutionResult GetFailedResult(ManifestResolvingConfiguration config, Exception exception)
    {
        // Unlike the other status results, this one carries the exception text in Message.
        return new DependencyResolutionResult(null)
        {
            ResolvingModuleType = config.ResolveOptions.DependencyType.DependencyTypeToResolvingModuleType(),
            DependencyResolverStatus = DependencyResolverStatus.FailedResolution,
            PackageManagerFile = config.ManifestFileRelativePath,
            Message = exception.Message
        };
    }

    private static DependencyResolverStatus AbsentResolverTypeToStatus(DependencyType type)
    {
        // For example, an Npm manifest with no registered resolver gets MissingEnvironmentNpm,
        // while any type without its own arm, Unknown included, gets FailedResolution.
        return type switch
        {
            DependencyType.CocoaPods => DependencyResolverStatus.MissingEnvironmentCocoa,
            DependencyType.Gradle => DependencyResolverStatus.MissingEnvironmentGradle,
            DependencyType.Npm => DependencyResolverStatus.MissingEnvironmentNpm,
            DependencyType.Pip => DependencyResolverStatus.MissingEnvironmentPip,
            DependencyType.Unknown => DependencyResolverStatus.FailedResolution,
            _ => DependencyResolverStatus.FailedResolution
        };
    }
}
