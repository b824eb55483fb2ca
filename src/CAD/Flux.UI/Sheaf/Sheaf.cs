using System.IO;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Flux
{
    /// <summary>A node of settings. The values live in the dictionary of its site (ISheafSite.SHDict),
    /// keyed by SH; a key not set at the site is read from its parent sites, then from the key's default.
    /// Derived classes expose the keys as properties (SheafEdit shows them) and nest other sheafs.</summary>
    public partial class Sheaf
    {
        /// <summary>How the settings dialog shows a setting (older names are aliases).</summary>
        public enum EState { Normal, Active = Normal, Hidden, Invisible = Hidden, Disabled, Inactive = Disabled }

        public enum EFilm { None, Top, Bottom, Both }
        public enum ETreatment { None, Oiled, Galvanized, Painted, Brushed }
        public enum EMicrojointType { Auto, Normal, Nano }
        public enum ELevel { Default, Low, Medium, High }
        public enum EGAPStrategy { Thickness, Radius }
        public enum EBendSafety { None, RampPos, RampStop, BoxPos, BoxStop, Mute, DSP, LaserPos, LaserStop, CameraPos, CameraStop }
        public enum EBGTransition { Auto, Time, Position, Pressure, Manual }
        public enum EBGMovePath { Direct, XFirst, RFirst }
        public enum EFootSwitch { Auto, Press, Hold }
        public enum ESheetLoad { Manual, Profile, Unloader }
        public enum EBendCalc { Table, KFactor, DIN, TechBilibin }
        public enum EDimTextPos { Above, Inline, Below }

        /// <summary>Defaults of the keys whose default is not the zero of their type.</summary>
        static readonly Dictionary<SH, object> sDefaults = new() {
            [SH.PartGap]            = 5f,
            [SH.WirejointWidth]     = 0.3f,
            [SH.WirejointSpacing]   = 100f,
            [SH.AppLength]          = 2f,
            [SH.ReducedApp]         = 1f,
            [SH.DimExtend]          = 2.0,
            [SH.DimOffset]          = 1.0,
            [SH.DimTxtSize]         = 3.5,
            [SH.DimLinDecimals]     = 2,
            [SH.DimAngDecimals]     = 1,
            [SH.ArrowSize]          = 2.5,
        };

        static readonly JsonSerializerOptions sJson = new() {
            IncludeFields               = true,
            IgnoreReadOnlyProperties    = true,
            IgnoreReadOnlyFields        = true,
            NumberHandling              = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters                  = { new JsonStringEnumConverter(), new Color32Json() },
        };

        /// <summary>A colour as its "#AARRGGBB" text (its fields are read-only)</summary>
        sealed class Color32Json : JsonConverter<Color32>
        {
            public override Color32 Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) => new(reader.GetString());
            public override void Write(Utf8JsonWriter writer, Color32 value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());
        }

        /// <summary>The first declared name of each key (aliases share a value).</summary>
        static readonly Dictionary<SH, string> sNames = typeof(SH).GetFields(BindingFlags.Public | BindingFlags.Static)
            .GroupBy(a => (SH)a.GetValue(null)!).ToDictionary(g => g.Key, g => g.First().Name);

        /// <summary>A value read from a file and not yet converted: Get converts it to the type asked.</summary>
        sealed record Raw(string Text);

        public Sheaf(ISheafSite site)
        {
            Site = site ?? new SheafHolder("", null);
        }

        /// <summary>Where this sheaf's values are set.</summary>
        public ISheafSite Site { get; }

        /// <summary>The site the value of key comes from: the first site up the parent chain
        /// that sets it, or null when it is the key's default.</summary>
        public ISheafSite GetSource(SH key)
        {
            for (var site = Site; site != null; site = site.SHParent)
                if (site.SHDict != null && site.SHDict.ContainsKey(key))
                    return site;
            return null;
        }

        public T Get<T>(SH key) => Get<T>(Site, key);

        public bool GetB(SH key) => Get<bool>(key);

        public float GetF(SH key) => Get<float>(key);

        public string GetS(SH key) => Get<string>(key);

        /// <summary>Counts the values set and loaded: what is made from settings (cut paths...) is made again when it
        /// changed since.</summary>
        public static int Generation { get; private set; }

        /// <summary>Sets the value at this sheaf's site (it then overrides the inherited one).</summary>
        public void Set(SH key, object value)
        {
            Generation++;
            var dict = Site.SHDict;
            if (dict == null)
                Site.SHDict = dict = [];
            dict[key] = value;
        }

        /// <summary>Writes the values one a line, "Name = value": only those set at the site
        /// when localOnly, else every value the site sets or inherits.</summary>
        public void Save(TextWriter writer, bool localOnly)
        {
            var all = new Dictionary<SH, object>();
            for (var site = Site; site != null; site = localOnly ? null : site.SHParent)
                if (site.SHDict != null)
                    foreach (var (key, value) in site.SHDict)
                        all.TryAdd(key, value);
            foreach (var (key, value) in all.OrderBy(a => a.Key))
                if (value != null)
                    writer.WriteLine(sNames[key] + " = " + ToText(value));
        }

        /// <summary>Reads the lines written by Save into dict. Blank lines, lines starting with '#'
        /// and unknown keys are skipped. The values are converted when first read.</summary>
        public static void Load(Stream stream, Dictionary<SH, object> dict)
        {
            Generation++;
            using var reader = new StreamReader(stream, leaveOpen: true);
            for (string line; (line = reader.ReadLine()) != null;) {
                int eq = line.IndexOf('=');
                if (eq < 0 || line.TrimStart().StartsWith('#'))
                    continue;
                if (Enum.TryParse(line[..eq].Trim(), out SH key) && Enum.IsDefined(key))
                    dict[key] = new Raw(line[(eq + 1)..].Trim());
            }
        }

        /// <summary>Removes from site the values equal to those it would inherit from baseSite.</summary>
        public static void Rebase(ISheafSite baseSite, ISheafSite site) => Rebase(baseSite, site.SHDict);

        /// <summary>Removes from dict the values equal to those baseSite supplies (or, where
        /// baseSite sets nothing, equal to the key's default).</summary>
        public static void Rebase(ISheafSite baseSite, Dictionary<SH, object> dict)
        {
            if (dict == null)
                return;
            foreach (var key in dict.Keys.ToList()) {
                object value = dict[key];
                var from = FindDict(baseSite, key);
                object inherited = from != null ? from[key] : sDefaults.GetValueOrDefault(key)
                    ?? (value != null && value.GetType().IsValueType ? Activator.CreateInstance(value.GetType()) : null);
                if (inherited == null ? value == null : value != null && ToText(inherited) == ToText(value))
                    dict.Remove(key);
            }
        }

        static T Get<T>(ISheafSite site, SH key)
        {
            var dict = FindDict(site, key);
            if (dict == null)
                return sDefaults.TryGetValue(key, out var def) ? ConvertTo<T>(def) : default;
            var value = dict[key];
            if (value is T t)
                return t;
            t = ConvertTo<T>(value);
            if (value is Raw && t != null)
                dict[key] = t;                                                  // keep the converted value
            return t;
        }

        static Dictionary<SH, object> FindDict(ISheafSite site, SH key)
        {
            for (; site != null; site = site.SHParent)
                if (site.SHDict != null && site.SHDict.ContainsKey(key))
                    return site.SHDict;
            return null;
        }

        static T ConvertTo<T>(object value)
        {
            if (value == null)
                return default;
            try {
                var type = typeof(T);
                if (value is Raw raw)
                    return (T)FromText(raw.Text, type);
                if (type.IsEnum && value is IConvertible)
                    return value is string s ? (T)Enum.Parse(type, s) : (T)Enum.ToObject(type, value);
                if (type.IsPrimitive && value is IConvertible)
                    return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return (T)FromText(ToText(value), type);                          // e.g. float[] read as double[]
            } catch (Exception) {
                return default;
            }
        }

        static object FromText(string text, Type type)
        {
            if (type == typeof(string))
                return Unescape(text);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return JsonSerializer.Deserialize(text, type, sJson);
        }

        static string ToText(object value) => value switch {
            Raw raw         => raw.Text,
            string s        => Escape(s),
            bool b          => b ? "true" : "false",
            Enum e          => e.ToString(),
            IConvertible c when value.GetType().IsPrimitive || value is decimal
                            => c.ToString(CultureInfo.InvariantCulture),
            _               => JsonSerializer.Serialize(value, value.GetType(), sJson),
        };

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");

        static string Unescape(string s)
        {
            if (!s.Contains('\\'))
                return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; ++i) {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) {
                    c = s[++i] switch { 'n' => '\n', 'r' => '\r', var x => x };
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
