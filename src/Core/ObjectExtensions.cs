namespace Flux;

/// <summary>Conversions and reflection helpers on any object.</summary>
public static class ObjectExtensions
{
    /// <summary>The value converted to T (numbers between kinds, enums, strings parsed), as BA.Convert.</summary>
    public static T Convert<T>(this object value) => BA.Convert<T>(value);

    /// <summary>The object as T, or null if it is not one.</summary>
    public static T As<T>(this object obj) where T : class => obj as T;

    /// <summary>Runs the action on the object and returns it, for use inside expressions.</summary>
    public static T Also<T>(this T obj, Action<T> action)
    {
        action(obj);
        return obj;
    }

    /// <summary>Sets the field or property at the dotted path, as BA.SetField.</summary>
    public static bool SetField(this object obj, string path, object value) => BA.SetField(obj, path, value);

    public static bool IsBlank(this string s) => string.IsNullOrWhiteSpace(s);

    /// <summary>The most derived class both types derive from (object if none other).</summary>
    public static Type CommonBase(this Type a, Type b)
    {
        for (var t = a; t != null; t = t.BaseType)
            if (t.IsAssignableFrom(b)) return t;
        return typeof(object);
    }
}
