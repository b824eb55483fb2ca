/*
 * Converts a Report to and from a line-based text template. Write emits a header comment, the page
 * settings, the item defaults, then each page item, with a subreport's children indented two
 * spaces and a table's columns as indented Column lines after it. Props turns public settable
 * properties into key="value" pairs through ToText. Read reverses this: Parse splits a line into
 * its kind and unescaped pairs, and Apply follows dotted keys down nested properties and sets the
 * last one through FromText. Read remembers the last table and the last top-level subreport so
 * that Column lines and indented lines attach to them.
 */
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Flux;

/// <summary>Reads and writes report templates: a text file, one line per object, a kind then key="value" pairs:
/// "Report" (page), "Default" (the item defaults), then the items ("RILabel Bound="36,36,200,50" Text="Part"");
/// a table's columns follow it as "Column" lines, a subreport's items follow it indented. Item settings are written
/// where they differ from the defaults.</summary>
static class ReportFile
{
    /// <summary>
    /// Designer and run-time state. These names are never written, even when they have a setter.
    /// </summary>
    static readonly HashSet<string> sSkip = ["IsSelected", "YActual", "SelectedIndex", "CurrentRow", "Filename"];
    static readonly CultureInfo sInv = CultureInfo.InvariantCulture;

    public static void Write(Report rep, TextWriter w)
    {
        w.WriteLine("# Flux report template");
        // These two lines are written without defaults, so every value is stored. Default must
        // come before the items: Read creates each item with a clone of RItemDefault as it stands
        // at that moment.
        w.WriteLine("Report" + Props(rep.Settings, null, ""));
        w.WriteLine("Default" + Props(rep.Settings.RItemDefault, null, ""));
        foreach (var item in rep.Items)
        {
            // Only one level of nesting is written. Read attaches every indented item line to the
            // last top-level subreport.
            WriteItem(item, w, "");
            if (item is RISubreport sub)
                foreach (var child in sub.Items)
                    WriteItem(child, w, "  ");
        }
    }

    static void WriteItem(RItem item, TextWriter w, string indent)
    {
        var sb = new StringBuilder(indent + item.GetType().Name);
        if (item is RIBitmap { Filename: not null } bmp)
            sb.Append(Pair("Filename", bmp.Filename)); // first: setting it reads the file, the Data after it wins
        sb.Append(Props(item, null, ""));
        // A setting equal to the report default is left out. On reading, it comes back from the
        // clone the item's constructor takes.
        sb.Append(Props(item.Settings, item.Owner.Settings.RItemDefault, "Settings."));
        if (item is RIPicture pic)
            sb.Append(Props(pic.Props, new RIPicture.PictureProps(), "Props."));
        w.WriteLine(sb);
        // A table inside a subreport gets its Column lines at four spaces. Read checks for Column
        // before it checks indentation, so nesting does not matter for columns.
        if (item is RITable tab)
            foreach (var col in tab.Cols)
                w.WriteLine(indent + "  Column" + Props(col, null, ""));
    }

    /// <summary>The pairs of the object's writable properties (those differing from defaults when given)</summary>
    static string Props(object obj, object defaults, string prefix)
    {
        var sb = new StringBuilder();
        foreach (var p in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            // Properties without a public setter are left out, as are the names in sSkip.
            if (!p.CanWrite || p.SetMethod?.IsPublic != true || sSkip.Contains(p.Name)) continue;
            // A linked bitmap keeps only its Filename, never its bytes.
            if (obj is RIBitmap { OnlyLink: true } && p.Name == "Data") continue;
            var v = p.GetValue(obj);
            // Null values are never written. When defaults are given, a value that Equals the
            // default is skipped too.
            if (v == null || defaults != null && Equals(v, p.GetValue(defaults))) continue;
            // Translated texts become one pair per language. For example, a property P holding
            // German → "Teil" gives P.German="Teil", which Apply's dictionary branch reads back.
            if (v is Dictionary<ELanguage, string> xl)
                foreach (var (lang, text) in xl)
                    sb.Append(Pair($"{prefix}{p.Name}.{lang}", text));
            else if (ToText(v) is string s)
                sb.Append(Pair(prefix + p.Name, s));
        }
        return sb.ToString();
    }

    /// <summary>
    /// The backslash is escaped first, so the backslashes added by the later escapes are not
    /// doubled. For example, a"b is written as a\"b, and Parse turns it back.
    /// </summary>
    static string Pair(string key, string value)
        => $" {key}=\"{value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r")}\"";

    /// <summary>
    /// Doubles and floats use "R" in the invariant culture so that FromText parses back the same
    /// value. Margins are written in the order FromText passes them to the Margin2 constructor.
    /// </summary>
    static string ToText(object v) => v switch
    {
        string s => s,
        bool or int or Enum => v.ToString(),
        double d => d.ToString("R", sInv),
        float f => f.ToString("R", sInv),
        Color32 c => "#" + c.Argb.ToString("X8"),
        Bound2 b => Join(b.XMin, b.YMin, b.XMax, b.YMax),
        Size2 z => Join(z.X, z.Y),
        Margin2 m => Join(m.Left, m.Bottom, m.Right, m.Top),
        byte[] bytes => Convert.ToBase64String(bytes),
        Pline[] plines => string.Join(";", plines.Select(ToPath)),
        _ => null,
    };

    static string Join(params double[] a) => string.Join(",", a.Select(x => x.ToString("R", sInv)));

    /// <summary>A pline as an SVG-style path (what the Pline(string) constructor reads)</summary>
    static string ToPath(Pline p)
    {
        // X and Y are separated by a space, and segments by their command letters.
        string P(Point2 a) => $"{a.X.ToString("R", sInv)} {a.Y.ToString("R", sInv)}";
        var sb = new StringBuilder("M " + P(p.P1));
        foreach (var s in p.Segs)
        {
            string r = s.Radius.ToString("R", sInv);
            int sweep = s.IsCCW ? 1 : 0;
            // A full circle starts and ends at the same point, so it cannot be one arc. It is
            // written as two half arcs through its midpoint.
            if (s.IsCircle)
                sb.Append($" A {r} {r} 0 0 {sweep} {P(s.Midpoint)} A {r} {r} 0 0 {sweep} {P(s.B)}");
            else if (s.IsCurved)
                sb.Append($" A {r} {r} 0 {(s.IsMajorArc ? 1 : 0)} {sweep} {P(s.B)}");
            else
                sb.Append(" L " + P(s.B));
        }
        return p.IsClosed ? sb + " Z" : sb.ToString();
    }

    public static Report Read(TextReader r)
    {
        var rep = new Report();
        RITable table = null;
        RISubreport sub = null;
        for (string line; (line = r.ReadLine()) != null;)
        {
            // The untrimmed line is kept because its leading space marks a subreport child. Blank
            // lines and lines starting with # are skipped.
            var text = line.TrimStart();
            if (text.Length == 0 || text[0] == '#') continue;
            bool child = line[0] == ' ';
            var (kind, pairs) = Parse(text);
            // A Column line with no table just before it falls through to the item switch and
            // throws as an unknown item.
            if (kind == "Report") Apply(rep.Settings, pairs);
            else if (kind == "Default") Apply(rep.Settings.RItemDefault, pairs);
            else if (kind == "Column" && table != null)
            {
                var col = new RITable.Column();
                Apply(col, pairs);
                table.Cols.Add(col);
            }
            else
            {
                // An item is created empty with the report as owner, so it clones the defaults
                // read so far. Apply then sets its path, bound and settings.
                RItem item = kind switch
                {
                    nameof(RILabel) => new RILabel(rep, ""),
                    nameof(RIField) => new RIField(rep, null),
                    nameof(RIPicture) => new RIPicture(rep, null),
                    nameof(RITable) => new RITable(rep, null),
                    nameof(RISubreport) => new RISubreport(rep, null),
                    nameof(RICode) => new RICode(rep, null),
                    nameof(RIShape) => new RIShape(rep),
                    nameof(RIBitmap) => new RIBitmap(rep),
                    nameof(RIThumbnails) => new RIThumbnails(rep, null),
                    _ => throw new InvalidDataException($"Unknown report item '{kind}'"),
                };
                Apply(item, pairs);
                // Any item line clears table, so Column lines attach only to a table directly
                // above them.
                table = item as RITable;
                // Indented items leave sub unchanged, so consecutive children all go to the same
                // subreport. An indented item with no subreport before it goes to the page.
                if (child && sub != null)
                    sub.Items.Add(item);
                else
                {
                    rep.Items.Add(item);
                    sub = item as RISubreport;
                }
            }
        }
        return rep;
    }

    /// <summary>The kind and the key/value pairs of a line</summary>
    static (string, List<(string, string)>) Parse(string line)
    {
        // The kind is the text up to the first space. Each key is the text from the end of the
        // previous value up to the next =".
        int sp = line.IndexOf(' ');
        var kind = sp < 0 ? line : line[..sp];
        var pairs = new List<(string, string)>();
        int i = sp < 0 ? line.Length : sp;
        while (i < line.Length)
        {
            int eq = line.IndexOf("=\"", i, StringComparison.Ordinal);
            if (eq < 0) break;
            var key = line[i..eq].Trim();
            var sb = new StringBuilder();
            // A value runs to the first unescaped quote. \n and \r become line breaks; any other
            // escaped character, such as \" or \\, stands for itself.
            for (i = eq + 2; i < line.Length && line[i] != '"'; i++)
            {
                if (line[i] == '\\' && i + 1 < line.Length)
                    sb.Append(line[++i] switch { 'n' => '\n', 'r' => '\r', var c => c });
                else
                    sb.Append(line[i]);
            }
            pairs.Add((key, sb.ToString()));
            // This skips the closing quote, so the next key search starts after it.
            i++;
        }
        return (kind, pairs);
    }

    /// <summary>Sets the properties named by the keys ("Settings.FontSize", "TextXL.German")</summary>
    static void Apply(object obj, List<(string key, string value)> pairs)
    {
        foreach (var (key, value) in pairs)
        {
            object target = obj;
            var parts = key.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                // A key naming a property the type does not have throws, which makes the whole
                // template fail to load.
                var p = target.GetType().GetProperty(parts[i]) ?? throw new InvalidDataException($"Unknown report key '{key}'");
                // For a translated-text dictionary, the next key part is the language. The
                // dictionary is created if null, the entry is set, and the rest of the key is not
                // used.
                if (p.PropertyType == typeof(Dictionary<ELanguage, string>) && i + 1 < parts.Length)
                {
                    var dict = (Dictionary<ELanguage, string>)p.GetValue(target) ?? new();
                    dict[Enum.Parse<ELanguage>(parts[i + 1])] = value;
                    p.SetValue(target, dict);
                    break;
                }
                if (i + 1 < parts.Length)
                    target = p.GetValue(target);
                else
                    p.SetValue(target, FromText(value, p.PropertyType));
            }
        }
    }

    /// <summary>
    /// Mirrors ToText type by type. Numbers use the invariant culture, and any other type throws.
    /// </summary>
    static object FromText(string s, Type t)
    {
        double[] N() => s.Split(',').Select(a => double.Parse(a, sInv)).ToArray();
        if (t == typeof(string)) return s;
        if (t == typeof(bool)) return bool.Parse(s);
        if (t == typeof(int)) return int.Parse(s, sInv);
        if (t == typeof(double)) return double.Parse(s, sInv);
        if (t == typeof(float)) return float.Parse(s, sInv);
        if (t.IsEnum) return Enum.Parse(t, s);
        // The Color32 and Pline constructors receive the text exactly as ToText wrote it.
        if (t == typeof(Color32)) return new Color32(s);
        if (t == typeof(Bound2)) { var a = N(); return new Bound2(a[0], a[1], a[2], a[3]); }
        if (t == typeof(Size2)) { var a = N(); return new Size2(a[0], a[1]); }
        if (t == typeof(Margin2)) { var a = N(); return new Margin2(a[0], a[1], a[2], a[3]); }
        if (t == typeof(byte[])) return Convert.FromBase64String(s);
        if (t == typeof(Pline[])) return s.Split(';').Select(a => new Pline(a)).ToArray();
        throw new InvalidDataException($"Cannot read a {t.Name} in a report");
    }
}
