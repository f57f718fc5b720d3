namespace ScaResolver;

/// <summary>
/// Vulnerability severities, lowest first.
/// </summary>
public enum Severity
{
    Info,
    Low,
    Medium,
    High,
    Critical
}
