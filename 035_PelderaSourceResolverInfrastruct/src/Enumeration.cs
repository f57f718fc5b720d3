using System.Reflection;

namespace Peldera.SourceResolver.Infrastructure;

/// <summary>
/// Base of classes whose values are their own public static fields or properties.
/// </summary>
public abstract class Enumeration
{
    public static IEnumerable<T> GetAll<T>() where T : Enumeration
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly;
        return typeof(T).GetFields(flags).Select(f => f.GetValue(null))
            .Concat(typeof(T).GetProperties(flags).Select(p => p.GetValue(null)))
            .OfType<T>();
    }
}
