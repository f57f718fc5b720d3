namespace ScaResolver.Exceptions;

/// <summary>
/// Thrown for a configuration file in a format no longer read (ini).
/// </summary>
public class ConfigurationNotSupportedException(string message) : Exception(message);
