/*
 * Python major version that scan arguments map a project path to.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

public enum PythonVersion
{
    Python2,
    Python3
}
