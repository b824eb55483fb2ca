namespace Flux;

/// <summary>The bends of a model as the bending technology shares them.</summary>
public partial class Model3
{
    /// <summary>Marks the bends the bending shares with the model: the pieces of one bend line (a bend split by a
    /// cutout) get one name, "B1", "B2"... in the order of their first piece, so the bending view names each bend line
    /// once; bends of no bend line keep their own names.</summary>
    public void MarkFlexShared()
    {
        int n = 0;
        foreach (var g in Flexes.Where(a => a.BendlineUID != 0).GroupBy(a => a.BendlineUID))
        {
            string name = $"B{++n}";
            foreach (var f in g) f.Moniker = name;
        }
    }
}
