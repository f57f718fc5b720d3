/*
 * Builds short random identifiers in a 4-4-2 dash-separated shape of lowercase letters and digits,
 * drawing every character from the process-wide shared random generator.
 */
namespace Peldera.SourceResolver.SandboxManagement;

public static class InternalExecutionIdGenerator
{
    // The shared instance is safe to use from several threads at once.
    private static readonly Random Random = System.Random.Shared;

    public static string GenerateInternalExecutionId()
    {
        return $"{GenerateUniqueSuffix(4)}-{GenerateUniqueSuffix(4)}-{GenerateUniqueSuffix(2)}";
    }

    private static string GenerateUniqueSuffix(int length = 4)
    {
        return new string(Enumerable.Range(0, length).Select(_ =>
        {
            var index = Random.Next(36);
            // Index 0-25 maps to 'a'-'z' and 26-35 maps to '0'-'9'; for example, 27 gives '1'.
            return (char)(index < 26 ? 'a' + index : '0' + index - 26);
        }).ToArray());
    }
}
