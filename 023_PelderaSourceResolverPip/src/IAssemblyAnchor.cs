namespace Peldera.SourceResolver.Pip;

/// <summary>
/// Marks this assembly for the registrar's type scan.
/// </summary>
public interface IAssemblyAnchor
{
}
