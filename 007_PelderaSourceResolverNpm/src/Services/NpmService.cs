using Newtonsoft.Json.Linq;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;

namespace Peldera.SourceResolver.Npm.Services;

/// <summary>
/// Installs what the command provider asks for (a lock file or node_modules) and adds the tree
/// `npm ls` prints: the manifest's dependencies are direct, and dev ones pass the flag on to
/// everything below them.
/// </summary>
public sealed class NpmService : INpmService
{
    private readonly INpmCommandExecutor _npmCommandExecutor;
    private readonly IJsonFileParser _jsonFileParser;
    private readonly IFileSystem _fileSystem;

    public NpmService(INpmCommandExecutor npmCommandExecutor, IJsonFileParser jsonFileParser, IFileSystem fileSystem)
    {
        _npmCommandExecutor = npmCommandExecutor;
        _jsonFileParser = jsonFileParser;
        _fileSystem = fileSystem;
    }

    public async Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService, string workingDirectory,
        NpmResolveOptions resolveOptions, INpmCommandProvider commandProvider)
    {
        var executionEnvironment = resolveOptions.UseLerna ? ExecutionEnvironment.Lerna : ExecutionEnvironment.Npm7;
        // The user's .npmrc, if one was given, also reaches the npm runs Lerna starts.
        var environmentVariables = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(resolveOptions.ConfigFileFullPath))
            environmentVariables["npm_config_userconfig"] = resolveOptions.ConfigFileFullPath;

        // A workspace member has its lock file at the workspace root and is never installed itself.
        var lockDirectory = string.IsNullOrEmpty(resolveOptions.PackageLockDirectory) ? workingDirectory : resolveOptions.PackageLockDirectory;
        var lockFileExists = _fileSystem.File.Exists(_fileSystem.Path.Combine(lockDirectory, Constants.PackageLockFileName))
                             || _fileSystem.File.Exists(_fileSystem.Path.Combine(lockDirectory, Constants.ShrinkwrapFileName));
        var installCommand = commandProvider.GetInstallCommand(resolveOptions, lockFileExists);
        if (resolveOptions.InstallDependenciesAllowed && !string.IsNullOrEmpty(installCommand))
            await _npmCommandExecutor.InstallDependencies(workingDirectory, installCommand, environmentVariables, executionEnvironment);

        var tree = JObject.Parse(await _npmCommandExecutor.ListDependencies(workingDirectory,
            commandProvider.GetListCommand(resolveOptions), environmentVariables, executionEnvironment));
        var manifest = _jsonFileParser.Parse<JObject>(_fileSystem.Path.Combine(workingDirectory, "package.json"));
        // Inside a workspace npm lists from the workspace root, where this manifest is one of the
        // root's dependencies.
        var name = (string?)manifest?["name"] ?? string.Empty;
        var manifestNode = (string?)tree["name"] == name ? tree : tree["dependencies"]?[name] ?? tree;
        var devDependencies = manifest?["devDependencies"] as JObject ?? new JObject();
        AddDependencies(dependencyResolutionService, manifestNode, null, devDependencies);
    }

    private static void AddDependencies(IDependencyResolutionService dependencyResolutionService, JToken node,
        ResolvedDependencyV2? parent, JObject devDependencies)
    {
        foreach (var (name, child) in node["dependencies"] as JObject ?? new JObject())
        {
            // npm prints a missing package (such as an optional one for another platform) without a version.
            if (child?["version"] is null) continue;
            var dependency = new ResolvedDependencyV2(Guid.NewGuid(), name, (string?)child["version"], parent is null,
                parent?.IsDevelopment ?? devDependencies.ContainsKey(name), ResolvingModuleType.Npm);
            if (parent is null) dependencyResolutionService.AddDependency(dependency);
            else dependencyResolutionService.AddChildDependency(parent, dependency);
            AddDependencies(dependencyResolutionService, child, dependency, devDependencies);
        }
    }
}
