/*
 * Prepares per-scan state before source resolution. It applies tenant feature flags to the scan
 * arguments, builds a user context and a project context through the context provider, and
 * publishes both into shared providers. Callers run SetupScan, then InitializeContexts, then
 * SetupScanContexts, and call CleanScanContexts when the scan ends, as SourceResolver does. Where
 * temporary files go depends on configuration: cloud runs use the system temp path, while other
 * runs get a dedicated folder that is stored on the project context under a named key.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Interfaces.TempFolderManagement;
using System.IO.Abstractions;
using System.Threading.Tasks;

namespace Peldera.SourceResolver;


public sealed class ScanSettingsBuilder : Interfaces.IScanSettingsBuilder
{
    private readonly ISourceResolverContextProvider _sourceResolverContextProvider;
    private readonly IProjectContextProvider _projectContextProvider;
    private readonly IScanArgumentsProvider _scanArgumentsProvider;
    private readonly IFeatureFlagsProvider _featureFlagsProvider;
    private readonly ISourceResolverConfiguration _configuration;
    private readonly IUserContextProvider _userContextProvider;
    private readonly ITempFolderCreator _tempFolderCreator;
    private readonly IFileSystem _fileSystem;

    public ScanSettingsBuilder(ISourceResolverContextProvider sourceResolverContextProvider, IProjectContextProvider projectContextProvider, IScanArgumentsProvider scanArgumentsProvider, IFeatureFlagsProvider featureFlagsProvider, ISourceResolverConfiguration configuration, IUserContextProvider userContextProvider, ITempFolderCreator tempFolderCreator, IFileSystem fileSystem)
    {
        _sourceResolverContextProvider = sourceResolverContextProvider;
        _projectContextProvider = projectContextProvider;
        _scanArgumentsProvider = scanArgumentsProvider;
        _featureFlagsProvider = featureFlagsProvider;
        _userContextProvider = userContextProvider;
        _tempFolderCreator = tempFolderCreator;
        _configuration = configuration;

        _fileSystem = fileSystem;
    }

    public void SetupScan(IScanArguments scanArguments)
    {
        // SetFeatureFlags is called with the tenant id before GetFeatureFlags, so the flags read
        // on the next line belong to this tenant.
        _featureFlagsProvider.SetFeatureFlags(scanArguments.TenantId);
        var featureFlags = _featureFlagsProvider.GetFeatureFlags();
        // This is an OR, so a flag can only switch quick analysis on and never off. For example,
        // an argument of false with a flag of true gives true, and an argument of true stays true
        // whatever the flag says.
        scanArguments.UseQuickAnalysis = scanArguments.UseQuickAnalysis || featureFlags.UseQuickAnalysis;
        // The arguments are stored only after the flag merge, so the provider holds the final
        // UseQuickAnalysis value.
        _scanArgumentsProvider.SetScanArguments(scanArguments);
    }

    public void SetupScanContexts(IProjectContext projectContext, IUserContext userContext)
    {
        _projectContextProvider.SetProjectContext(projectContext);
        _userContextProvider.SetUserContext(userContext);
    }

    public void CleanScanContexts()
    {
        // The user context is reset before the project context, which is the reverse of the order
        // used in SetupScanContexts.
        _userContextProvider.ResetUserContext();
        _projectContextProvider.ResetProjectContext();
    }

    /// <summary>
    /// Builds both contexts without publishing them; the caller must pass the returned pair to
    /// SetupScanContexts. The user context is built first, and IsCloud decides which way the
    /// project context is built.
    /// </summary>
    public async Task<(IUserContext UserContext, IProjectContext ProjectContext)> InitializeContexts(ScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo, string projectPath)
    {
        IUserContext userContext = GetUserContext(scanArguments);
        IProjectContext projectContext = _configuration.IsCloud
            ? await GetCloudProjectContext(scanArguments, privateDependencyInfo, projectPath)
            : await GetScaResolverProjectContext(scanArguments, privateDependencyInfo, projectPath);

        return (userContext, projectContext);
    }


    private IUserContext GetUserContext(IScanArguments scanArguments)
    {
        return _sourceResolverContextProvider.GetUserContext(scanArguments);
    }

    private async Task<IProjectContext> GetProjectContext(string projectPath, string temporaryFilesPath, ScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo)
    {
        return await _sourceResolverContextProvider.CreateProjectContext(projectPath, temporaryFilesPath, scanArguments, privateDependencyInfo);
    }

    private async Task<IProjectContext> GetCloudProjectContext(ScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo, string projectPath)
    {
        // Cloud runs use the shared system temp path. No folder is created here, so nothing is
        // stored under the deletion key.
        var tempFolderPath = _fileSystem.Path.GetTempPath();
        return await GetProjectContext(projectPath, tempFolderPath, scanArguments, privateDependencyInfo);
    }

    private async Task<IProjectContext> GetScaResolverProjectContext(ScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo, string projectPath)
    {
        // The folder is created before the project context because its Path is passed into the
        // context.
        var tempFolder = _tempFolderCreator.CreateFolderForTemporaryFiles(scanArguments, projectPath);

        var projectContext = await GetProjectContext(projectPath, tempFolder.Path, scanArguments, privateDependencyInfo);
        // Stores the folder object under "DELETE_TEMPORARY_FOLDER". The add and update delegates
        // both return this folder, so any earlier value under that key is replaced.
        projectContext.AddOrUpdateContextValue("DELETE_TEMPORARY_FOLDER", () => tempFolder, _ => tempFolder);
        return projectContext;
    }
}
