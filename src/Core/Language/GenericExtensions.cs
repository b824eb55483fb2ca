namespace Flux;

/// <summary>Helpers on values of any type: chained calls, membership, enum flag tests</summary>
public static class GenericExtensions
{
    /// <summary>Runs action on obj and returns obj, for chains in initializers</summary>
    public static T Perform<T>(this T obj, Action<T> action)
    {
        action(obj);
        return obj;
    }

    /// <summary>Runs action(obj, arg) and returns obj, e.g. .Perform(DockPanel.SetDock, Dock.Left)</summary>
    public static T Perform<T, TArg>(this T obj, Action<T, TArg> action, TArg arg)
    {
        action(obj, arg);
        return obj;
    }

    /// <summary>True if the value equals one of values</summary>
    public static bool IsAnyOf<T>(this T value, params T[] values) => values.Contains(value);

    /// <summary>True if the value has at least one of the flags set</summary>
    public static bool HasAny<T>(this T value, T flags) where T : struct, Enum =>
        (Bits(value) & Bits(flags)) != 0;

    /// <summary>True if the value has none of the flags set</summary>
    public static bool HasNone<T>(this T value, T flags) where T : struct, Enum => !value.HasAny(flags);

    static ulong Bits<T>(T v) where T : struct, Enum =>
        Type.GetTypeCode(typeof(T)) == TypeCode.UInt64 ? Convert.ToUInt64(v) : unchecked((ulong)Convert.ToInt64(v));

    /// <summary>Does nothing: lets a property be read (for its side effect) as a statement</summary>
    public static void Noop<T>(this T value) { }
}
