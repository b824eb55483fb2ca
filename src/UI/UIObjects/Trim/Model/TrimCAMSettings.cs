namespace Flux;

/// <summary>The settings of trimming fixtures (egg-crate rib plates on a base plate).</summary>
public class TrimCAMSettings : Sheaf
{
    public TrimCAMSettings(ISheafSite site) : base(site) { }

    /// <summary>
    /// Each of these settings gives its default (4 here) only while GetSource finds nothing for the
    /// key. Once a value is set, even one equal to the default, Get&lt;T&gt; reads the stored
    /// value. The defaults lie inside their Range bounds.
    /// </summary>
    [Range(3, 10, 1)]
    public int PlatesAlongX { get => Or(SH.PlatesAlongX, 4); set => Set(SH.PlatesAlongX, value); }

    [Range(3, 10, 1)]
    public int PlatesAlongY { get => Or(SH.PlatesAlongY, 4); set => Set(SH.PlatesAlongY, value); }

    /// <summary>Height of the part's lowest point over the base plate</summary>
    [Length, Range(50, 300, 10)]
    public float MountOffset { get => Or(SH.MountOffset, 100f); set => Set(SH.MountOffset, value); }

    [Length, Range(2, 5, 0.5)]
    public float RibThickness { get => Or(SH.RibThickness, 3f); set => Set(SH.RibThickness, value); }

    [Length, Range(3, 10, 0.5)]
    public float BaseThickness { get => Or(SH.BaseThickness, 6f); set => Set(SH.BaseThickness, value); }

    /// <summary>How far the rib grid reaches past the part</summary>
    [Length, Range(5, 25, 5)]
    public float RibGridPadding { get => Or(SH.RibGridPadding, 10f); set => Set(SH.RibGridPadding, value); }

    /// <summary>How far the base plate reaches past the rib grid</summary>
    [Length, Range(50, 250, 10)]
    public float BasePlateMargin { get => Or(SH.BasePlateMargin, 100f); set => Set(SH.BasePlateMargin, value); }

    /// <summary>The key's value, or def while nothing sets it</summary>
    T Or<T>(SH key, T def) => GetSource(key) == null ? def : Get<T>(key);
}
