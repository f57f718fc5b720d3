using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

/// <summary>
/// A package manager could not do its part; Status is what the manifest's result reports, and
/// Command, Error and Output describe the command that failed, when one did.
/// </summary>
public class PackageManagerException : Exception
{
    public PackageManagerException(string message, ResolvingModuleType resolvingModuleType, DependencyResolverStatus status,
        string command = "", string error = "", string output = "") : base(message)
    {
        ResolvingModuleType = resolvingModuleType;
        Status = status;
        Command = command;
        Error = error;
        Output = output;
    }

    public ResolvingModuleType ResolvingModuleType { get; }
    public DependencyResolverStatus Status { get; }
    public string Command { get; }
    public string Error { get; }
    public string Output { get; }

    public void Log(IExtendedLogger logger) =>
        logger.Warning(Message, this, new { ResolvingModuleType, Status, Command, Error, Output });
}
