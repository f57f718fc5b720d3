/*
 * Container failures carry either the command request or its result, and whichever one the chosen
 * constructor did not receive stays null. StartingSandboxException wraps the result of a failed
 * sandbox start with a fixed message.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.SandboxManagement.Exceptions;

[ExcludeFromCodeCoverage]
public abstract class ContainerException : Exception
{
    public CommandRequest? Request { get; }
    public CommandResult? Result { get; }

    protected ContainerException(CommandRequest request, string message) : base(message)
    {
        Request = request;
    }
    
    protected ContainerException(CommandResult result, string message) : base(message)
    {
        Result = result;
    }
}

[ExcludeFromCodeCoverage]
public sealed class StartingSandboxException : ContainerException
{
    public StartingSandboxException(CommandResult result) : base(result, "Something went wrong when starting the sandbox.")
    {
    }
}
