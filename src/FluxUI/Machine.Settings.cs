namespace Flux;

/// <summary>The settings of a machine: the values of mc:&lt;id&gt;/settings.curl (read when first needed), the top of the
/// settings inheritance (a laser book, a page, a cut config... inherit from their machine).</summary>
public abstract partial class Machine : ISheafSite, ISheafEditFilter
{
    /// <summary>The settings set at the machine (read from its settings file when first asked)</summary>
    public Dictionary<SH, object> SHDict
    {
        get
        {   if (mSettings == null && Id != null)
            {   _ = FactoryDefaults;                                                  // as first read: the settings dialogs' callers overwrite the file themselves
                mSettings = ReadSettings(SettingsFile);
            }
            return mSettings;
        }
        set => mSettings = value;
    }
    Dictionary<SH, object> mSettings;

    public ISheafSite SHParent => null;
    public string SHName => Name;

    /// <summary>The settings file of the machine</summary>
    public string SettingsFile => $"mc:{Id}/settings.curl";

    /// <summary>The settings the machine ships with (mc:&lt;id&gt;/settings.factory.curl, else its settings file as first read)</summary>
    public Dictionary<SH, object> FactoryDefaults
        => mFactory ??= BA.ExistsRead($"mc:{Id}/settings.factory.curl") ? ReadSettings($"mc:{Id}/settings.factory.curl")
                                                                        : ReadSettings(SettingsFile);
    Dictionary<SH, object> mFactory;

    /// <summary>All the settings of the machine as the settings dialog shows them</summary>
    public virtual Sheaf FullSettings => new Sheaf(this);

    /// <summary>Writes the settings set at the machine to its settings file</summary>
    public void SaveSettings()
    {
        _ = FactoryDefaults;                                                      // keep the shipped values before overwriting
        using var stream = BA.OpenWrite(SettingsFile);
        using var w = new StreamWriter(stream);
        new Sheaf(this).Save(w, true);
    }

    static Dictionary<SH, object> ReadSettings(string file)
    {
        var dict = new Dictionary<SH, object>();
        using var stream = BA.OpenRead(file);
        if (stream != null)
            Sheaf.Load(stream, dict);
        return dict;
    }

    // ISheafEditFilter (the machine settings dialog)
    public virtual Sheaf.EState GetState(SH sh, string path) => Sheaf.EState.Normal;
    public Sheaf.EState GetState(SH sh) => GetState(sh, "");
    public virtual List<object> GetValues(SH sh) => null;
}
