/*
 * Builds templates as strings: a sandbox template from execution environments, a template path and
 * a parameters string; a package-managers template; and an image-pull template from a file path.
 * It also exposes the two container names and a SecureSandbox flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.SandboxManagement;

public interface ITemplateManager
{
    string MainContainerName { get; }
    string PackageManagersContainerName { get; }
    bool SecureSandbox { get; }

    Task<string> CreateSandboxTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments, string templatePath, string parameters);

    Task<string> CreatePackageManagersTemplate(IEnumerable<ExecutionEnvironment> executionEnvironments, string templatePath);

    Task<string> CreatePullImagesTemplate(string templateFilePath);
}
