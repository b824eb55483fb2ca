namespace Flux;

/// <summary>A component of a transfer cell (a shelf or table the part is put on, or a robot's gripper), placed on the
/// floor by CS. Made from a cell item, its table is the item's top.</summary>
public partial class TTComponent(TransferCell cell, string name, TransferPos.EKind kind, Bound3 tableBound, CoordSystem cs)
{
    /// <summary>A component standing for the item (the component's origin at the item's reference point)</summary>
    public TTComponent(TransferCell cell, BCellItem item, CoordSystem cs) : this(cell, item.Name, TransferPos.EKind.Shelf, default, cs)
        => Item = item;

    public TransferCell Cell { get; } = cell;
    public string Name { get; set; } = name;
    public TransferPos.EKind Kind { get; } = kind;

    /// <summary>The cell item it stands for (null: a plain table)</summary>
    public BCellItem Item { get; set; }

    /// <summary>The top of the component's table, in its own coordinates (the item's top when it stands for one)</summary>
    public Bound3 TableBound => Item == null ? tableBound : TopOf(Item);

    public CoordSystem CS { get; set; } = cs;

    /// <summary>From the component's coordinates to the floor's</summary>
    public Matrix3 Xfm => Matrix3.To(CS);

    public override string ToString() => Name;

    /// <summary>The item's top face, its reference point at the origin</summary>
    static Bound3 TopOf(BCellItem item)
    {
        Vector3 s = item.Size, r = item.UIRefPoint;
        return new Bound3(-r.X, -r.Y, s.Z, s.X - r.X, s.Y - r.Y, s.Z);
    }
}
