using System.Runtime.CompilerServices;

namespace Flux;

/// <summary>An entity of a 3D model: its model, layer, colour, selection and highlight flags, and the meshes it is
/// drawn and picked with (in model coordinates).</summary>
public abstract class Entity3 : INotifyPropChanged
{
    protected Entity3() => UID = ++sLastUID;

    /// <summary>The model holding this entity (set when it is added to one).</summary>
    public Model3 Model { get; internal set; }

    /// <summary>A number naming the entity (unique in this session; the model view may renumber).</summary>
    public int UID { get; set; }

    public Layer2 Layer { get; set; }

    /// <summary>The entity's own colour; Color32.Nil means the layer's (or the default) colour.</summary>
    public Color32 Color
    {
        get => mColor;
        set { mColor = value; PFire(EProp.Xfm); }
    }

    public bool IsSelected { get => mSelected; set { if (mSelected != value) { mSelected = value; PFire(EProp.Selection); } } }
    public bool IsHighlighted { get => mHighlighted; set { if (mHighlighted != value) { mHighlighted = value; PFire(EProp.Xfm); } } }
    public bool IsColliding { get => mColliding; set { if (mColliding != value) { mColliding = value; PFire(EProp.Xfm); } } }

    /// <summary>The triangle meshes of the entity, in model coordinates.</summary>
    public abstract IEnumerable<Mesh3> EnumMeshes();

    /// <summary>The extent of the entity's meshes.</summary>
    public virtual Bound3 Bound => new(EnumMeshes().SelectMany(a => a.Pts));

    /// <summary>The entity as plain meshes moved by <paramref name="xfm"/> (what an exploded block leaves).</summary>
    public virtual Entity3 CopyXformed(Matrix3 xfm)
    {
        var mesh = new Mesh3();
        foreach (var m in EnumMeshes())
        {
            int b = mesh.Pts.Count;
            mesh.Pts.AddRange(m.Pts.Select(p => p * xfm));
            mesh.Tris.AddRange(m.Tris.Select(i => i + b));
        }
        return new E3Mesh(mesh) { Color = Color, Layer = Layer };
    }

    public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => mPCHandler += handler;
    public void PUnwatch(PropChangedHandler handler) => mPCHandler -= handler;
    public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

    public override string ToString() => $"{GetType().Name} #{UID}";

    PropChangedHandler mPCHandler;
    Color32 mColor = Color32.Nil;
    bool mSelected, mHighlighted, mColliding;
    static int sLastUID;
}
