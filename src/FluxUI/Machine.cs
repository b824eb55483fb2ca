using System.Reflection;

namespace Flux;

/// <summary>The base of the machines (BendMachine, CutMachine, FoldMachine...). Each kind adds its own members in its
/// own file; a machine is found through the machine index (MCIndex) and made as the class "{Type}Machine", or
/// "{Type}Machine{Model}" when its settings name a MachineModel that has a class of its own (a fold "7K": FoldMachine7K).</summary>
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
        Machine Make(Type t) { var m = (Machine)Activator.CreateInstance(t, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, [], null);
                               m.Id = mci.Id; m.Name = mci.Name; return m; }
        var mc = Make(type);
        if (new Sheaf(mc).GetS(SH.MachineModel) is { Length: > 0 } model && type.Assembly.GetType(type.FullName + model) is { } sub && sub.IsSubclassOf(type))
            mc = Make(sub);
        if (!justDescribe)
            sShared[mci.Id] = mc;
        return mc;
    }
    static readonly Dictionary<string, Machine> sShared = new(StringComparer.OrdinalIgnoreCase);

    public override string ToString() => $"{Id}. {Name}";
}
