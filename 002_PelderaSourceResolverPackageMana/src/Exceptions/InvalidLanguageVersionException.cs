namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions;

/// <summary>
/// No manifest could be resolved because the installed language versions do not match the
/// configured ones.
/// </summary>
public sealed class InvalidLanguageVersionException(string message) : Exception(message);
