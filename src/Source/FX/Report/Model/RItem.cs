using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Flux;

/// <summary>An item of a report: a frame on the page (Bound, in points, Y down) showing a text, a data value, a
/// table... Path names its data ("Part.Name"; "Part.Holes[0].Diameter" inside a subreport, whose current row replaces
/// the [0]). Render draws it through a page device and returns the bottom Y it reached (more than Bound.YMax for items
/// that grow with their data).</summary>
[HubModify]
public abstract class RItem : INotifyPropChanged
{
    protected RItem(Report owner, string path)
    {
        Owner = owner;
        Path = path;
        Settings = owner.Settings.RItemDefault.Clone();
    }

    public Report Owner { get; }
    /// <summary>The data path ("Part.Name")</summary>
    public string Path { get; set; }

    public Bound2 Bound
    {
        get => mBound;
        set { mBound = value; PFire(EProp.Bound); }
    }

    public RItemSettings Settings { get; set; }

    public bool IsSelected
    {
        get => mSelected;
        set { if (mSelected != value) { mSelected = value; PFire(EProp.Selected); } }
    }

    /// <summary>The subreport holding the item (null on the page)</summary>
    public RISubreport Envelope { get; internal set; }

    /// <summary>The item starts a new page when the report runs</summary>
    public bool PageBreakBefore { get; set; }

    /// <summary>The item shows only when the object at this path exists (the object owning its data)</summary>
    public string VisibilitySourcePath { get; set; }

    /// <summary>The item shows only when the value at this path is true (or set); null or "" for always</summary>
    public string VisibilityPath { get; set; }

    /// <summary>The bottom Y of the item as last rendered in the designer</summary>
    public double YActual { get; set; }

    /// <summary>The value at a data path; inside a subreport its current row stands for the [0] of its path</summary>
    public object GetDataSource(string path)
    {
        if (path.IsBlank()) return null;
        var env = Envelope;
        if (env != null && env.CurrentRow > 0 && env.Path != null && path.StartsWith(env.Path + "[0]"))
            path = $"{env.Path}[{env.CurrentRow}]{path[(env.Path.Length + 3)..]}";
        object obj = null;
        bool first = true;
        foreach (var part in path.Split('.'))
        {
            var name = part;
            int index = -1, br = part.IndexOf('[');
            if (br > 0 && part.EndsWith(']'))
            {
                index = int.Parse(part[(br + 1)..^1], CultureInfo.InvariantCulture);
                name = part[..br];
            }
            if (first)
                obj = Owner.Source.TryGetValue(name, out var root) ? root : null;
            else
                obj = BA.GetField(obj, name);
            first = false;
            if (index >= 0)
                obj = obj is IList list && index < list.Count ? list[index] : null;
            if (obj == null) return null;
        }
        return obj;
    }

    /// <summary>The paths offered to show the item only when true: the [Rep] booleans of the object owning its
    /// data; null when there is none</summary>
    public List<string> GetVisibilityPaths()
    {
        var src = VisibilitySourcePath.IsBlank() ? null : GetDataSource(VisibilitySourcePath);
        if (src == null) return null;
        var list = src.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => p.PropertyType == typeof(bool) && p.GetCustomAttribute<RepAttribute>() != null)
            .Select(p => VisibilitySourcePath + "." + p.Name).ToList();
        if (list.Count == 0) return null;
        list.Insert(0, "");
        return list;
    }

    /// <summary>Is the item shown with the current data?</summary>
    public bool IsVisible()
    {
        if (!VisibilitySourcePath.IsBlank() && GetDataSource(VisibilitySourcePath) == null) return false;
        if (VisibilityPath.IsBlank()) return true;
        return GetDataSource(VisibilityPath) switch
        {
            null => false,
            bool b => b,
            string s => s.Length > 0,
            IConvertible c => c.ToDouble(CultureInfo.InvariantCulture) != 0,
            _ => true,
        };
    }

    /// <summary>The height the item takes with the current data (Bound.Height unless it grows)</summary>
    public virtual double GetActualHeight() => Bound.Height;

    /// <summary>Draws the item; returns the bottom Y it reached</summary>
    public abstract double Render(IPageDevice dev, Report.EView view);

    /// <summary>Does the view show the data's values (else the paths)?</summary>
    protected static bool ShowsData(Report.EView view) => view is Report.EView.Mini or Report.EView.Flats;

    /// <summary>Draws the background, then the fill and stroke of the frame</summary>
    protected void DrawFrame(IPageDevice dev, Bound2 b)
    {
        var s = Settings;
        if (!s.BgrdColor.IsNil)
        {
            dev.StrokeColor = Color32.Nil;
            dev.StrokeWidth = 0;
            dev.FillColor = s.BgrdColor;
            dev.DrawRectangle(b);
        }
        if (!s.FillColor.IsNil || (!s.StrokeColor.IsNil && s.StrokeWidth > 1e-3))
        {
            s.SetPen(dev, s.FillColor);
            dev.DrawRectangle(b);
        }
    }

    /// <summary>A data value as text: numbers with decimals (-1: up to 3) in a unit (0 mm, 1 inch, 2 %, 3 as is)</summary>
    public static string Format(object value, int decimals = -1, int unit = 0)
    {
        switch (value)
        {
            case null: return "";
            case string s: return s;
            case bool b: return b ? "Yes".XL() : "No".XL();
            case Enum e: return e.XL();
            case double or float or decimal:
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (unit == 1) d /= 25.4;
                else if (unit == 2) d *= 100;
                var t = decimals < 0 ? d.ToS(3) : d.ToString("F" + decimals, CultureInfo.InvariantCulture);
                return unit == 2 ? t + "%" : t;
            case IEnumerable list: return string.Join(", ", list.Cast<object>().Select(a => Format(a, decimals, unit)));
            default: return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    // INotifyPropChanged
    public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        => BA.PWatch(ref mPCHandler, handler, file, line);
    public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
    public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

    PropChangedHandler mPCHandler;
    Bound2 mBound;
    bool mSelected;
}
