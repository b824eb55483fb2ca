namespace Flux;

/// <summary>Leads the links between the planes and bends of a sheet-metal model from its base plane: each bend's
/// leeward plane is the one nearer the base plane (a bend reached from its other side is turned round).</summary>
static class SheetLinks
{
    public static void Build(Model3 model)
    {
        var flexes = model.Flexes.ToList();
        var ends = flexes.ToDictionary(f => f, f => (lee: f.Leeward, winds: f.Windward.ToList()));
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
                if (seen.Contains(f) || (e.lee != at && !e.winds.Contains(at))) continue;
                if (e.lee != at) f.TurnRound();
                f.LinkTo(at);
                seen.Add(f);
                foreach (var other in e.lee == at ? e.winds : [e.lee])
                    if (other != null && seen.Add(other)) { other.LinkTo(f); todo.Enqueue(other); }
                foreach (var w in e.lee == at ? [] : e.winds)      // the flange's other pieces (a notch ending in the zone splits it) stay with at
                    if (seen.Add(w)) { w.LinkTo(at); todo.Enqueue(w); }
            }
        }
    }
}
