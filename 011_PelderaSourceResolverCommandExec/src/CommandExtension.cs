/*
 * Quotes text as one literal single-quoted shell argument.
 */
namespace Peldera.SourceResolver.CommandExecution.Abstractions;

public static class CommandExtension
{
    public static string WrapWithSingleQuotes(this string commandToExecute)
    {
        // For example, it's becomes 'it'\''s'.
        return $"\'{commandToExecute.Replace("\'", @"'\''")}\'";
    }
    
}
