namespace Peldera.Infra;

/// <summary>
/// How a settings property is read: <see cref="DefaultValue"/> is used when its environment
/// variable is absent and <see cref="AllowDefault"/> is set.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ConfigurationOptionsAttribute : Attribute
{
    public bool AllowDefault { get; set; }

    public object? DefaultValue { get; set; }
}
