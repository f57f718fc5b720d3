/*
 * Installs the whole requirements file with one executor call and reports success or the
 * PackageManagerException. It is always available and has priority 0, so it is tried before any
 * other strategy.
 */
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.Parsers;
using Peldera.SourceResolver.Pip.Models;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;

namespace Peldera.SourceResolver.Pip.DependencyResolution;

internal sealed class InstallPipFullDependenciesStrategy : IInstallPipDependenciesStrategy
{
    public int Priority => 0;

    public bool CanInstall()
    {
        return true;
    }

    public async Task<InstallationResultDto> TryInstall(string venvPath, string baseDirectory, string manifestFilePath,
        string additionalParameters, IPipCommandExecutor commandExecutor, IDictionary<string, string> proxyEnvVars)
    {
        try
        {
            await commandExecutor.InstallRequirementsFile(proxyEnvVars, additionalParameters, manifestFilePath,
                baseDirectory, venvPath);
        }
        catch (PackageManagerException exception)
        {
            // The failure is returned rather than thrown, so the next strategy can still run.
            return new InstallationResultDto {IsSuccess = false, Exception = exception};
        }

        return new InstallationResultDto {IsSuccess = true, Exception = null};
    }
}
