namespace Flux;

/// <summary>Leads the links between the planes and bends of a sheet-metal model from its base plane: each bend's
/// leeward plane is the one nearer the base plane (a bend reached from its other side is turned round).</summary>
static class SheetLinks
{
    public static void Build(Model3 model)
    {
        var flexes = model.Flexes.ToList();
        var ends = flexes.ToDictionary(f => f, f => (lees: Side([f.Leeward]), winds: Side(f.Windward)));
        foreach (var t in model.Entities.OfType<E3Thick>()) t.Unlink();
        var root = model.Baseplane;
        if (root == null) return;
        var todo = new Queue<E3Thick>([root]);
        var seen = new HashSet<E3Thick> { root };
        while (todo.Count > 0)
        {
            var at = todo.Dequeue();
            foreach (var (f, e) in ends)
            {
                if (seen.Contains(f) || (!e.lees.Contains(at) && !e.winds.Contains(at))) continue;
                bool lee = e.lees.Contains(at);
                if (!lee) f.TurnRound();
                f.LinkTo(at);
                seen.Add(f);
                foreach (var other in lee ? e.winds : e.lees)
                    if (seen.Add(other)) { other.LinkTo(f); todo.Enqueue(other); }
                foreach (var w in lee ? e.lees : e.winds)      // the flange's other pieces (a notch ending in the zone splits it) stay with at
                    if (seen.Add(w)) { w.LinkTo(at); todo.Enqueue(w); }
            }
        }
    }

    /// <summary>The pieces of one side of a bend: those given and the pieces linked to them plane to plane (a flange a notch splits).</summary>
    internal static List<E3Thick> Side(IEnumerable<E3Thick> pieces)
    {
        var side = pieces.Where(a => a != null).ToList();
        for (int i = 0; i < side.Count; i++)
            side.AddRange(side[i].Windward.Append(side[i].Leeward).OfType<E3Plane>().Where(a => !side.Contains(a)).ToList());
        return side;
    }
}
