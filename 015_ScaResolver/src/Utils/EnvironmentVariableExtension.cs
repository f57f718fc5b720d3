/*
 * Lets a setting name an environment variable: that variable's value is used when it exists,
 * otherwise the text itself.
 */
using Peldera.Logging.Abstractions;
using Peldera.Infra;

namespace ScaResolver.Utils;

public static class EnvironmentVariableExtension
{
    public static string EnvironmentVariableOrValue(this string envVar)
    {
        if (envVar.IsNullOrEmpty())
            return envVar;

        var value = Environment.GetEnvironmentVariable(envVar);

        return value ?? envVar;
    }
}
