using System.IO;
namespace Flux
{
    public static partial class BA
    {
        /// <summary>The virtual roots and their folders under FX.DataDir: "wad:" (the program's art and resources), "mc:"
        /// (machines), "ftool:" (fold tools, in FoldTools where the tool inventory adds them) and "bgrip:" (bend
        /// grippers). Other names are plain paths.</summary>
        static readonly Dictionary<string, string> sRoots = new() { ["wad"] = "wad", ["mc"] = "mc", ["ftool"] = "FoldTools", ["bgrip"] = "bgrip" };

        /// <summary>The real path of a virtual file name ("mc:7/settings.curl" is DataDir/mc/7/settings.curl)</summary>
        static string MapPath(string name)
        {
            int colon = name.IndexOf(':');
            if (colon > 1 && sRoots.TryGetValue(name[..colon].ToLowerInvariant(), out var folder))
            {   var rest = name[(colon + 1)..].Replace('\\', '/').TrimStart('/');
                return Path.Combine(FX.DataDir, folder, rest);
            }
            return name;
        }

        /// <summary>Opens a (virtual) file for reading; null if it does not exist</summary>
        public static Stream OpenRead(string name)
        {
            var path = MapPath(name);
            return File.Exists(path) ? File.OpenRead(path) : null;
        }

        /// <summary>Creates or overwrites a (virtual) file, creating its folder</summary>
        public static Stream OpenWrite(string name)
        {
            var path = MapPath(name);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            return File.Create(path);
        }

        /// <summary>Does the (virtual) file exist?</summary>
        public static bool ExistsRead(string name) => File.Exists(MapPath(name));

        /// <summary>Deletes the (virtual) file if it exists</summary>
        public static void DeleteFile(string name)
        {
            var path = MapPath(name);
            if (File.Exists(path)) File.Delete(path);
        }

        /// <summary>The lines of a (virtual) text file</summary>
        public static string[] ReadAllLines(string name) => File.ReadAllLines(MapPath(name));

        /// <summary>The files under a virtual root (or folder) ending in ext, named as the root names them ("ftool:sub/a.tdata")</summary>
        public static IEnumerable<string> EnumFiles(string root, string ext)
        {
            var dir = MapPath(root);
            if (!Directory.Exists(dir)) return [];
            if (!root.EndsWith(':') && !root.EndsWith('/')) root += "/";
            return Directory.EnumerateFiles(dir, "*" + ext, SearchOption.AllDirectories)
                .Where(a => a.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                .Select(a => root + Path.GetRelativePath(dir, a).Replace('\\', '/'))
                .OrderBy(a => a, StringComparer.OrdinalIgnoreCase);
        }
    }
}
