namespace Flux;

/// <summary>A placed instance of a <see cref="Block3"/>.</summary>
public class E3Insert(Block3 block, Matrix3 xfm) : Entity3
{
    public Block3 Block { get; set; } = block;

    /// <summary>From the block's coordinates to the model's.</summary>
    public Matrix3 Xfm { get; set; } = xfm;

    public override IEnumerable<Mesh3> EnumMeshes()
    {
        foreach (var m in Block.Entities.SelectMany(a => a.EnumMeshes()))
        {
            var c = new Mesh3();
            c.Pts.AddRange(m.Pts.Select(p => p * Xfm));
            c.Tris.AddRange(m.Tris);
            yield return c;
        }
    }
}
