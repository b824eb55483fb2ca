namespace Flux;

/// <summary>One installed machine as the machine index lists it: its id, kind and name.
/// The index is the file mc:manifest.txt, one machine a line: "Id|Type|Name" (Type is Bend, Cut or Fold; # starts a comment).</summary>
public sealed class MCIndex
{
    public MCIndex(string id, string type, string name) => (Id, Type, Name) = (id, type, name);

    /// <summary>The machine's id, also its folder under mc:</summary>
    public string Id { get; }
    /// <summary>The kind of machine: the class name without "Machine" (Bend, Cut, Fold)</summary>
    public string Type { get; }
    public string Name { get; }

    /// <summary>Is this the index entry of the machine mc?</summary>
    public bool Matches(Machine mc) => mc != null && string.Equals(mc.Id, Id, StringComparison.OrdinalIgnoreCase);

    public override string ToString() => $"{Id}. {Name}";

    /// <summary>The installed machines, read from mc:manifest.txt (empty when there is none)</summary>
    public static IReadOnlyList<MCIndex> Installed => sInstalled ??= Read();
    static IReadOnlyList<MCIndex> sInstalled;

    public static bool AnyBend => Installed.Any(a => a.Type == "Bend");
    public static bool AnyCut => Installed.Any(a => a.Type == "Cut");
    public static bool AnyFold => Installed.Any(a => a.Type == "Fold");

    /// <summary>Forget the index read so far (after the manifest has changed)</summary>
    public static void Reload() => sInstalled = null;

    /// <summary>Reads the entries of the manifest; lines without the three fields are skipped</summary>
    public static List<MCIndex> Parse(IEnumerable<string> lines)
        => lines.Select(a => a.Trim())
                .Where(a => a.Length > 0 && !a.StartsWith('#'))
                .Select(a => a.Split('|', 3).Select(b => b.Trim()).ToArray())
                .Where(a => a.Length == 3 && a[0].Length > 0 && a[1].Length > 0)
                .Select(a => new MCIndex(a[0], a[1], a[2]))
                .ToList();

    static List<MCIndex> Read() => BA.ExistsRead(Manifest) ? Parse(BA.ReadAllLines(Manifest)) : [];

    public const string Manifest = "mc:manifest.txt";
}
