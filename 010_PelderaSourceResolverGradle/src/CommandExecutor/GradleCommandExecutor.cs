/*
 * Runs Gradle's dependencies task for a build's root project and modules, and reports the Gradle
 * version for environment info. A report takes at most four runs: the wrapper or installed gradle,
 * a wrapper retry after switching its download URL, then two generated fallback projects in a
 * temporary copy of the build files. The first successful run's output is returned. Otherwise a
 * PackageManagerException carries the last run's error and output.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Gradle.Fallback;
using Peldera.SourceResolver.Gradle.GradleWrapperFallbacks;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Gradle.CommandExecutor;

public sealed class GradleCommandExecutor(
    IExtendedLogger logger,
    ICommandExecutor commandExecutor,
    IScanArgumentsProvider scanArgumentsProvider,
    IGradleFallbackService gradleFallbackService,
    IOperatingSystemProvider operatingSystemProvider,
    IFileSystem fileSystem) : IGradleCommandExecutor
{
    private const string Gradle = "gradle";
    private const string VersionCommand = "gradle --version";
    /// <summary>
    /// Used both to detect the wrapper and by the download URL switch before the retry.
    /// </summary>
    private readonly GradleWrapperUtil _wrapperUtil = new(fileSystem);

    public async Task<ExecutionEnvironmentInfo> GetExecutionEnvironmentInfo(ExecutionEnvironment executionEnvironment)
    {
        // Runs gradle --version with no working directory; a failed run gives an empty version
        // instead of throwing.
        var result = await Execute(string.Empty, VersionCommand, executionEnvironment);
        return ExecutionEnvironmentInfo.Empty.WithPackageManagerInfo(Constants.PackageManager,
            result.Success ? ToolVersionParser.ParseToolVersion(logger, Constants.PackageManager, result.Output) : string.Empty);
    }

    /// <summary>
    /// Reports the root project and every module, through the wrapper when the build has one. A
    /// failed wrapper run is retried once with the distribution from services.gradle.org. When the
    /// build still cannot run, the build files are copied to a temporary folder and the fallback
    /// project, then the Maven one, is generated and reported there.
    /// </summary>
    public async Task<string> GetDependenciesReport(string baseDirectory, string workingDirectory, IEnumerable<GradleModule> modules)
    {
        // The scan's extra Gradle arguments follow the report tasks.
        scanArgumentsProvider.GetScanArguments().AdditionalScanArguments.TryGetValue(DependencyType.Gradle, out var arguments);
        // Modules app and lib with extra arguments --offline give "dependencies app:dependencies
        // lib:dependencies --offline". With no arguments, the null value prints as nothing and
        // TrimEnd drops the trailing space.
        var tasks = $"{string.Join(' ', modules.Select(module => $"{module.Name}:dependencies").Prepend("dependencies"))} {arguments}".TrimEnd();
        var wrapper = _wrapperUtil.WrapperExists(workingDirectory);
        // A wrapper is started through sh on non-Windows systems, so it runs without the execute
        // bit; with no wrapper, the installed gradle is used.
        var tool = !wrapper ? Gradle : operatingSystemProvider.IsWindows ? "gradlew.bat" : "sh gradlew";
        var result = await Execute(workingDirectory, $"{tool} {tasks}", ExecutionEnvironment.Default);
        // Only a wrapper run is retried; a plain gradle failure goes straight to the fallbacks.
        if (!result.Success && wrapper)
        {
            new SwitchGradleDownloadUrl(_wrapperUtil, workingDirectory).Apply();
            result = await Execute(workingDirectory, $"{tool} {tasks}", ExecutionEnvironment.Default);
        }

        if (result.Success)
            return result.Output;

        // A fresh GUID folder under the temp path keeps runs apart. The using declaration disposes
        // it on both the return and the throw below.
        using var copy = new DisposableFolder(fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), Guid.NewGuid().ToString()),
            logger, operatingSystemProvider, fileSystem);
        // The Gradle fallback project is tried first, and the Maven one only if that run fails.
        foreach (var generate in new Func<string, string, IEnumerable<GradleModule>, Task>[]
                     { gradleFallbackService.GenerateFallbackProject, gradleFallbackService.GenerateFallbackMaven })
        {
            // The build files are copied again each round with overwrite, so the Maven attempt
            // starts from the original build files instead of the first fallback's rewritten ones.
            var fallbackDirectory = CopyBuildFiles(baseDirectory, workingDirectory, modules, copy.Path);
            await generate(copy.Path, fallbackDirectory, modules);
            // Fallback runs use the installed gradle, because the copy holds no wrapper files.
            result = await Execute(fallbackDirectory, $"{Gradle} {tasks}", ExecutionEnvironment.Default);
            if (result.Success)
                return result.Output;
        }

        // The report names the tasks rather than the full command, along with the last attempt's
        // error and output.
        throw new PackageManagerException("Gradle could not report the dependencies", ResolvingModuleType.Gradle,
            DependencyResolverStatus.FailedResolution, tasks, result.Error, result.Output);
    }

    /// <summary>
    /// Copies the build's build files and gradle.properties, keeping their paths relative to the
    /// scanned folder, and returns the copy of the working directory.
    /// </summary>
    private string CopyBuildFiles(string baseDirectory, string workingDirectory, IEnumerable<GradleModule> modules, string copyDirectory)
    {
        // The layout is kept: base /repo with working /repo/android gives android, so the copy's
        // working folder is <copy>/android.
        var relativeDirectory = fileSystem.Path.GetRelativePath(baseDirectory, workingDirectory);
        fileSystem.Directory.CreateDirectory(fileSystem.Path.Combine(copyDirectory, relativeDirectory));
        // Module manifest paths are relative to the base directory. Files that do not exist there
        // are skipped.
        foreach (var file in modules.Select(module => module.ManifestFile)
                     .Append(fileSystem.Path.Combine(relativeDirectory, Constants.BuildFileName))
                     .Append(fileSystem.Path.Combine(relativeDirectory, "gradle.properties"))
                     .Where(file => fileSystem.File.Exists(fileSystem.Path.Combine(baseDirectory, file))))
        {
            var target = fileSystem.Path.Combine(copyDirectory, file);
            // Each target lies under the copy folder, so it always has a parent directory to
            // create.
            fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(target)!);
            fileSystem.File.Copy(fileSystem.Path.Combine(baseDirectory, file), target, true);
        }

        // Returned even when nothing was copied; the folder was created above, so the fallback can
        // still write into it.
        return fileSystem.Path.Combine(copyDirectory, relativeDirectory);
    }

    private async Task<CommandResult> Execute(string workingDirectory, string command, ExecutionEnvironment executionEnvironment)
    {
        logger.PackageManagerExecutingCommand(Constants.PackageManager, command);
        var result = await commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, executionEnvironment));
        if (!result.Success)
            logger.PackageManagerExecutingCommandFailed(Constants.PackageManager, command);

        return result;
    }
}
