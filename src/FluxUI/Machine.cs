using System.Reflection;

namespace Flux;

/// <summary>The base of the machines (BendMachine, CutMachine, FoldMachine...). Each kind adds its own members in its
/// own file; a machine is found through the machine index (MCIndex) and made as the class "{Type}Machine".</summary>
public abstract partial class Machine
{
    /// <summary>The machine's id, also its folder under mc:</summary>
    public string Id { get; private set; }
    public string Name { get; private set; }

    /// <summary>The machine of the given id, made as the class its index entry names. A full Get returns the one
    /// shared machine of that id; justDescribe makes a fresh machine carrying only its index data. Returns null,
    /// with a message unless silent, if the id is not installed or its kind has no class.</summary>
    public static Machine Get(string id, bool justDescribe = false, bool silent = false)
    {
        var mci = MCIndex.Installed.FirstOrDefault(a => string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase));
        var type = mci == null ? null : typeof(Machine).Assembly.GetType($"Flux.{mci.Type}Machine");
        if (type == null || type.IsAbstract || !type.IsSubclassOf(typeof(Machine)))
        {   if (!silent) FX.Out(EOut.Error, "Machine.NotInstalled", id);
            return null;
        }
        if (!justDescribe && sShared.TryGetValue(mci.Id, out var shared))
            return shared;
        var mc = (Machine)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, [], null);
        mc.Id = mci.Id;
        mc.Name = mci.Name;
        if (!justDescribe)
            sShared[mci.Id] = mc;
        return mc;
    }
    static readonly Dictionary<string, Machine> sShared = new(StringComparer.OrdinalIgnoreCase);

    public override string ToString() => $"{Id}. {Name}";
}
