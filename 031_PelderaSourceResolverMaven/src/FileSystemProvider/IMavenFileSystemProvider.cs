/*
 * Declares a lookup that maps a working directory to an output file path.
 */
namespace Peldera.SourceResolver.Maven.FileSystemProvider;

internal interface IMavenFileSystemProvider
{
    string GetOutputFile(string workingDirectory);
}
