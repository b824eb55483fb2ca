namespace Flux;

/// <summary>A node of a machine or fixture assembly: its geometry, its placement on its parent, a joint (turning
/// about or sliding along an axis, within limits) and alternative variants (other geometry and sub-tree shown in
/// its place). The nodes form a tree through <see cref="Children"/>.</summary>
public class Mechanism(string name, Model3 model = null)
{
    public enum EJoint { None, Rotary, Linear }

    public string Name { get; set; } = name;

    /// <summary>The geometry of this node, in its own coordinates.</summary>
    public Model3 Model { get; set; } = model;

    public Mechanism Parent { get; private set; }
    public List<Mechanism> Children { get; } = [];

    /// <summary>The placement on the parent with the joint at zero.</summary>
    public Matrix3 Xfm { get; set; } = Matrix3.Identity;

    public EJoint Joint { get; set; }

    /// <summary>The joint axis in this node's coordinates (a point on it and its direction).</summary>
    public Point3 JOrg { get; set; }
    public Vector3 JAxis { get; set; } = Vector3.ZAxis;

    /// <summary>Joint limits and value (radians for a rotary joint, mm for a linear one); the value stays within the limits.</summary>
    public double JMin { get; set; }
    public double JMax { get; set; }
    public double JValue { get => mValue; set { mValue = Math.Clamp(value, Math.Min(JMin, JMax), Math.Max(JMin, JMax)); Changed?.Invoke(); } }

    /// <summary>Alternative forms of this node (null if none); NVariant 0 is the node itself, k the k-th variant.</summary>
    public Mechanism[] Variants { get; set; }
    public int NVariant { get => mVariant; set { mVariant = Variants == null ? 0 : Math.Clamp(value, 0, Variants.Length); Changed?.Invoke(); } }

    /// <summary>What the node stands for when picked (a tool, a backgauge finger...).</summary>
    public object SelectionProxy { get; set; }

    /// <summary>How the node is drawn (Off: hidden, Mask: see-through).</summary>
    public EShading Shading { get => mShading; set { mShading = value; Changed?.Invoke(); } }

    public bool IsColliding { get => mColliding; set { mColliding = value; Changed?.Invoke(); } }

    /// <summary>True while the node is shown selected.</summary>
    public bool IsSelected { get => mSelected; set { mSelected = value; Changed?.Invoke(); } }

    /// <summary>Raised when the joint value, the variant or a display flag changes.</summary>
    public event Action Changed;

    /// <summary>The geometry and the sub-tree of the variant in use.</summary>
    public Model3 ActiveModel => mVariant == 0 ? Model : Variants[mVariant - 1].Model;
    public IEnumerable<Mechanism> ActiveChildren => mVariant == 0 ? Children : Variants[mVariant - 1].Children;

    public Mechanism Add(Mechanism child)
    {
        child.Parent = this;
        Children.Add(child);
        return child;
    }

    /// <summary>The joint's motion at its value, in this node's coordinates.</summary>
    public Matrix3 JointXfm => Joint switch {
        EJoint.Rotary => Matrix3.Rotation(JOrg, JAxis, mValue),
        EJoint.Linear => Matrix3.Translation(JAxis.Normalized() * mValue),
        _ => Matrix3.Identity
    };

    /// <summary>From this node's coordinates to its parent's.</summary>
    public Matrix3 LocalXfm => JointXfm * Xfm;

    /// <summary>From this node's coordinates to the root's.</summary>
    public Matrix3 WorldXfm => Parent == null ? LocalXfm : LocalXfm * Parent.WorldXfm;

    /// <summary>This node and the nodes under it, as the variants in use show them.</summary>
    public IEnumerable<Mechanism> EnumTree => ActiveChildren.SelectMany(a => a.EnumTree).Prepend(this);

    /// <summary>This node and every node under it, those of unused variants too.</summary>
    public IEnumerable<Mechanism> DeepEnumTree
        => Children.Concat(Variants?.SelectMany(v => v.Children) ?? []).SelectMany(a => a.DeepEnumTree).Prepend(this);

    /// <summary>The node's geometry placed in the root's coordinates (null if it has none).</summary>
    public Collider Collider
    {
        get
        {
            var meshes = ActiveModel?.EnumMeshes().ToList();
            if (meshes == null || meshes.Count == 0) return null;
            var w = WorldXfm;
            var mesh = new Mesh3();
            foreach (var m in meshes)
            {
                int b = mesh.Pts.Count;
                mesh.Pts.AddRange(m.Pts.Select(p => p * w));
                mesh.Tris.AddRange(m.Tris.Select(i => i + b));
            }
            return new Collider(mesh);
        }
    }

    /// <summary>The extent of the tree in the root's coordinates.</summary>
    public Bound3 Bound => new(EnumTree.Select(a => a.Collider).Where(c => c != null).SelectMany(c => c.ToMesh().Pts));

    /// <summary>The first node of the tree (unused variants too) with the name; null if none.</summary>
    public Mechanism FindChild(string name) => DeepEnumTree.FirstOrDefault(a => a.Name == name);

    public override string ToString() => Name;

    double mValue;
    int mVariant;
    bool mColliding, mSelected;
    EShading mShading = EShading.Realistic;
}
