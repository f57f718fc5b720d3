/*
 * Builds a settings object for an interface at runtime. DispatchProxy creates an instance whose
 * getters read a dictionary, and LoadFromEnvironmentVariables fills that dictionary once, one
 * environment variable per property, converted to the property's type. Later changes to the
 * environment are not seen. RegisterConfiguration loads at registration, so a missing required
 * variable fails there.
 */
using System.ComponentModel;
using System.Reflection;
using Autofac;

namespace Peldera.Infra;

/// <summary>
/// Fills a settings interface from environment variables named as its properties, falling back to
/// the <see cref="ConfigurationOptionsAttribute"/> defaults.
/// </summary>
public static class ConfigurationProvider
{
    public static T LoadFromEnvironmentVariables<T>() where T : class
    {
        // DispatchProxy requires T to be an interface.
        var proxy = DispatchProxy.Create<T, ConfigurationProxy>();
        var values = ((ConfigurationProxy)(object)proxy).Values;

        foreach (var property in GetProperties(typeof(T)))
        {
            values[property.Name] = ReadValue(property);
        }

        return proxy;
    }

    public static T RegisterConfiguration<T>(this ContainerBuilder builder) where T : class
    {
        var configuration = LoadFromEnvironmentVariables<T>();
        builder.RegisterInstance(configuration).As<T>().SingleInstance();
        return configuration;
    }

    private static IEnumerable<PropertyInfo> GetProperties(Type type) =>
        type.GetProperties().Concat(type.GetInterfaces().SelectMany(i => i.GetProperties()));

    private static object? ReadValue(PropertyInfo property)
    {
        var options = property.GetCustomAttribute<ConfigurationOptionsAttribute>();
        var text = Environment.GetEnvironmentVariable(property.Name);

        if (text is null)
        {
            // Only a property marked with AllowDefault false is required. A property without the
            // attribute falls back to its type's default, such as 0 or false.
            if (options is { AllowDefault: false })
            {
                throw new InvalidOperationException($"Environment variable '{property.Name}' is not set.");
            }

            return Convert(options?.DefaultValue, property.PropertyType);
        }

        return Convert(text, property.PropertyType);
    }

    private static object? Convert(object? value, Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        // Conversion targets the underlying type of a nullable, so "5" for int? gives 5. Enum text
        // is parsed ignoring case, other text uses the invariant converter ("42" gives int 42),
        // and a non-string default of another type goes through ChangeType (int 30 for a double
        // gives 30.0).
        return value switch
        {
            null => type.IsValueType && Nullable.GetUnderlyingType(type) is null ? Activator.CreateInstance(type) : null,
            _ when target.IsInstanceOfType(value) => value,
            string text when target.IsEnum => Enum.Parse(target, text, true),
            string text => TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text),
            _ => System.Convert.ChangeType(value, target)
        };
    }
}

public class ConfigurationProxy : DispatchProxy
{
    internal Dictionary<string, object?> Values { get; } = new();

    /// <summary>
    /// Getters and setters map to the Values key after their get_ or set_ prefix. A getter for a
    /// name never loaded returns null, and any other method throws.
    /// </summary>
    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        var name = targetMethod!.Name;
        if (name.StartsWith("get_"))
        {
            return Values.GetValueOrDefault(name[4..]);
        }

        if (name.StartsWith("set_"))
        {
            Values[name[4..]] = args![0];
            return null;
        }

        throw new NotSupportedException(name);
    }
}
