using System.Reflection;

namespace Flux;

/// <summary>Reflection helpers: typed property reads, element types of list-like types</summary>
public static class ReflectionExtensions
{
    /// <summary>The value of the property on obj, as T</summary>
    public static T Get<T>(this PropertyInfo pi, object obj) => (T)pi.GetValue(obj);

    /// <summary>True if the type is an array or a list (implements IList&lt;T&gt;); elemType is then its item type</summary>
    public static bool IsVector(this Type type, out Type elemType)
    {
        elemType = null;
        if (type.IsArray)
        {
            if (type.GetArrayRank() != 1) return false;
            elemType = type.GetElementType();
            return true;
        }
        var list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>) ? type
            : type.GetInterfaces().FirstOrDefault(a => a.IsGenericType && a.GetGenericTypeDefinition() == typeof(IList<>));
        elemType = list?.GetGenericArguments()[0];
        return elemType != null;
    }
}
