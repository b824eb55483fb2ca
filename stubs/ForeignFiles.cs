// STAND-INS for readers of other makers' file formats that are not rebuilt here: the ARV bend tool library (a
// vendor's tool database), a panel bender controller's XML model dump, and PDG part files. Their formats belong to
// those vendors; these readers keep the callers' shape and read nothing, so the callers' "nothing to show" path runs.
namespace Flux
{
    /// <summary>Import of an ARV bend tool library. Stand-in: reads nothing, so every list stays empty</summary>
    public class TBendLibImport
    {
        public class Tool { public List<Pline> Shape { get; } = []; }
        public class Disk { public Pline Shape { get; set; } }

        public List<Tool> Imported { get; } = [];
        public List<Tool> Updated { get; } = [];
        public List<Tool> Duplicate { get; } = [];
        public List<Tool> Unsupported { get; } = [];
        public List<Tool> Skipped { get; } = [];
        public List<Disk> Disks { get; } = [];

        public void Load(IEnumerable<string> files, bool tools, bool disks, bool thumbnail) { }
    }

    /// <summary>The part geometry in a panel bender controller's XML dump. Stand-in: gives no drawing</summary>
    public class FoldModelGeomDumper(System.Xml.Linq.XDocument doc)
    {
        public Drawing2 Dump(bool flat) => null;
    }

    /// <summary>PDG part files. Stand-in: gives no part</summary>
    public static class PDGThumbnailReader
    {
        public static Part LoadFrom(string file) => null;
    }
}
