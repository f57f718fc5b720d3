/*
 * Declares an async check for private repositories, given a working directory and a relative file
 * path.
 */
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Maven.PrivateRepositoryChecker;

public interface IPrivateRepositoryChecker
{
    Task<bool> HasPrivateRepositories(string workingDirectory, string relativeFilePath);
}
