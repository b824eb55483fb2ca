using System.Reflection;

namespace Flux;

/// <summary>Reading the panel attributes off members.</summary>
public static class AttributeExtensions
{
    /// <summary>True if the member (property, field, enum value, type) carries an attribute of type T</summary>
    public static bool HasAttribute<T>(this MemberInfo member) where T : Attribute
        => member != null && member.IsDefined(typeof(T), true);
}
