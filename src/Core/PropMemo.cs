using System.Reflection;

namespace Flux;

/// <summary>Remembers a field or property (of an object, or a static one when given a Type), optionally sets it to a
/// new value, and restores the remembered value when disposed: using (new PropMemo(CmdBar.It, "SelectedCmd", cmd)) ...</summary>
public sealed class PropMemo : IDisposable
{
    /// <summary>Remembers the member; the caller may change it until Dispose restores it</summary>
    public PropMemo(object obj, string name)
    {
        mObj = obj;
        mName = name;
        mOld = Get();
    }

    /// <summary>Remembers the member and sets it to value</summary>
    public PropMemo(object obj, string name, object value) : this(obj, name) => Set(value);

    public void Dispose()
    {
        if (mDone) return;
        mDone = true;
        Set(mOld);
    }

    object Get() => mObj is Type t ? Static(t) switch
    {
        PropertyInfo p => p.GetValue(null),
        FieldInfo f => f.GetValue(null),
        _ => throw new MissingMemberException(t.Name, mName),
    } : BA.GetField(mObj, mName);

    void Set(object value)
    {
        if (mObj is Type t)
        {
            switch (Static(t))
            {
                case PropertyInfo p: p.SetValue(null, value); break;
                case FieldInfo f: f.SetValue(null, value); break;
            }
        }
        else if (!BA.SetField(mObj, mName, value))
            throw new MissingMemberException(mObj?.GetType().Name, mName);
    }

    MemberInfo Static(Type t)
    {
        const BindingFlags any = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        return (MemberInfo)t.GetProperty(mName, any) ?? t.GetField(mName, any);
    }

    readonly object mObj, mOld;
    readonly string mName;
    bool mDone;
}
