namespace Flux;

/// <summary>A place of the part in a transfer sequence: on a component (shelf, index table, repository table), at a
/// placement local to it.</summary>
public class TransferPos(TTComponent shelf, CoordSystem local, bool finishedPart)
{
    public enum EKind { Shelf, IndexTable, RepoTable }

    public TTComponent Shelf { get; } = shelf;
    public EKind Kind => Shelf.Kind;

    /// <summary>The part's placement in the component's coordinates</summary>
    public CoordSystem Local { get; set; } = local;

    /// <summary>True if the part is already processed here (after the press)</summary>
    public bool FinishedPart { get; } = finishedPart;

    /// <summary>A world direction turned into the component's coordinates (unit; zero for no move)</summary>
    public Vector3 GetPartAdjustDir(Vector3 v)
    {
        if (v.IsZero) return Vector3.Zero;
        var cs = Shelf.CS;
        return new Vector3(v.Dot(cs.VecX), v.Dot(cs.VecY), v.Dot(cs.VecZ)).Normalized();
    }
}
