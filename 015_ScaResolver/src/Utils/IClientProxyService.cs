namespace ScaResolver.Utils;

/// <summary>
/// The proxy settings of the tool's own HTTP clients. Nothing reads it yet, so it has no members.
/// </summary>
public interface IClientProxyService;
