/*
 * Creates a folder for a scan's temporary files and returns it as a DisposableFolder for the
 * caller to dispose.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Interfaces.TempFolderManagement
{
    public interface ITempFolderCreator
    {
        DisposableFolder CreateFolderForTemporaryFiles(IScanArguments scanArguments, string projectPath);
    }
}
