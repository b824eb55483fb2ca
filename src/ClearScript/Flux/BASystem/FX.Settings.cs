using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Flux
{
    public static partial class FX
    {
        /// <summary>The user's environment settings</summary>
        public static EnvSettings Env { get; private set; } = new();
        /// <summary>The import/export settings</summary>
        public static IOSettings IO { get; private set; } = new();
        /// <summary>Small remembered choices ("RecentCell")</summary>
        public static Notes Notes { get; private set; } = new();
        /// <summary>The program's settings tree (drawing, cutting, bending, folding...): the top of every settings
        /// inheritance chain</summary>
        public static FluxSettings Settings { get; } = new(new AppSettingsSite());

        /// <summary>The user's settings file (JSON); the tests set their own</summary>
        public static string SettingsFile
        {
            get => sSettingsFile ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName, "settings.json");
            set => sSettingsFile = value;
        }
        static string sSettingsFile;

        static readonly JsonSerializerOptions sJson = new()
        {
            WriteIndented = true,
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>Saves Env, IO, Notes and the [PStatic] fields to the settings file</summary>
        public static void SaveSettings()
        {
            var root = new JsonObject
            {
                ["Env"] = JsonSerializer.SerializeToNode(Env, sJson),
                ["IO"] = JsonSerializer.SerializeToNode(IO, sJson),
                ["Notes"] = JsonSerializer.SerializeToNode(Notes, sJson),
            };
            var statics = new JsonObject();
            foreach (var (key, field) in PStaticFields())
                try { statics[key] = JsonSerializer.SerializeToNode(field.GetValue(null), field.FieldType, sJson); }
                catch (Exception e) when (e is TypeInitializationException || e.InnerException is TypeInitializationException) { }   // a class that cannot start here (WPF under the tests)
            root["PStatic"] = statics;
            var sheaf = new StringWriter();
            Settings.Save(sheaf, true);
            root["Sheaf"] = sheaf.ToString();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(SettingsFile)));
            File.WriteAllText(SettingsFile, root.ToJsonString(sJson));
        }

        /// <summary>Loads the settings file if there is one (else keeps the defaults); a value that no longer
        /// reads is skipped. DefaultUnit starts as Env.Unit.</summary>
        public static void LoadSettings()
        {
            JsonObject root = null;
            try
            {   if (File.Exists(SettingsFile)) root = JsonNode.Parse(File.ReadAllText(SettingsFile)) as JsonObject;
            }
            catch (JsonException e) { Out(EOut.Warning, $"{SettingsFile}: {e.Message}"); }
            Env = Read<EnvSettings>(root?["Env"]) ?? new();
            IO = Read<IOSettings>(root?["IO"]) ?? new();
            Notes = Read<Notes>(root?["Notes"]) ?? new();
            DefaultUnit = Env.Unit;
            Settings.Site.SHDict.Clear();
            if (root?["Sheaf"] is JsonValue sheaf && sheaf.TryGetValue(out string text))
                Sheaf.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)), Settings.Site.SHDict);
            if (root?["PStatic"] is JsonObject statics)
                foreach (var (key, field) in PStaticFields())
                    if (statics[key] is JsonNode node)
                        try { field.SetValue(null, node.Deserialize(field.FieldType, sJson)); }
                        catch (Exception e) when (e is JsonException or NotSupportedException or InvalidOperationException or TypeInitializationException || e.InnerException is TypeInitializationException) { }
        }

        static T Read<T>(JsonNode node) where T : class
        {
            try { return node?.Deserialize<T>(sJson); }
            catch (JsonException) { return null; }
        }

        /// <summary>The static fields marked [PStatic] in Flux and the assemblies built on it, keyed "Type.field"</summary>
        static IEnumerable<(string, FieldInfo)> PStaticFields()
        {
            var flux = typeof(FX).Assembly;
            var asms = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == flux || a.GetReferencedAssemblies().Any(r => r.Name == flux.GetName().Name));
            foreach (var asm in asms)
                foreach (var type in LoadableTypes(asm))
                {
                    FieldInfo[] fields;
                    try { fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); }
                    catch (TypeLoadException) { continue; }
                    catch (FileNotFoundException) { continue; }
                    foreach (var f in fields)
                        if (!f.IsLiteral && !f.IsInitOnly && f.IsDefined(typeof(PStaticAttribute)))
                            yield return ($"{type.FullName}.{f.Name}", f);
                }
        }

        // Types whose base types are missing at run time (WPF windows under the tests) are skipped
        static IEnumerable<Type> LoadableTypes(Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }

    /// <summary>The user's environment settings (saved with FX.SaveSettings)</summary>
    public class EnvSettings
    {
        /// <summary>The language of the texts; a change raises FX.LanguageChanged</summary>
        public ELanguage Language
        {
            get => mLanguage;
            set { if (BA.Set(ref mLanguage, value)) FX.FireLanguageChanged(); }
        }
        ELanguage mLanguage;
        /// <summary>The unit new documents start in</summary>
        public EUnit Unit { get; set; }
        /// <summary>Decimals shown for lengths in panels</summary>
        public int UIDecimals { get; set; } = 2;
        /// <summary>Bend angles are shown as exterior angles (180° - the included angle)</summary>
        public bool UseExteriorAngle { get; set; }
        /// <summary>The command strip shows a caption under each icon</summary>
        public bool CmdBarCaption
        {
            get => mCmdBarCaption;
            set { if (BA.Set(ref mCmdBarCaption, value)) FX.Settings.SSite.PFire(EProp.CmdBarCaption); }
        }
        bool mCmdBarCaption = true;
        /// <summary>The thickness (mm) last chosen</summary>
        public double RecentThickness { get; set; }
        /// <summary>The material last chosen</summary>
        public string RecentMatl { get; set; } = "";
    }

    /// <summary>The import and export settings (saved with FX.SaveSettings)</summary>
    public class IOSettings
    {
        /// <summary>The thickest sheet (mm) a document accepts</summary>
        public double MaxThickness { get; set; } = 50;
        /// <summary>How imported drawing layers are recognized, by name and colour</summary>
        public LayerUse[] LayerUses { get; set; } = [];
    }

    /// <summary>Small remembered choices, saved with the settings</summary>
    public class Notes : Dictionary<string, string>
    {
        public void Set(string key, string value) => this[key] = value;
    }
}
