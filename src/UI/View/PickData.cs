namespace Flux;

/// <summary>What <see cref="Lux.Pick"/> found under the mouse.</summary>
public class PickData
{
    /// <summary>The VModel that drew what was hit.</summary>
    public VModel VModel { get; init; }

    /// <summary>The point hit, in world coordinates.</summary>
    public Point3 PtWorld { get; init; }

    /// <summary>The point hit, in the VModel's own coordinates.</summary>
    public Point3 PtLocal { get; init; }

    /// <summary>The nearest <see cref="XfmVModel"/> above the VModel (the instance it was picked in), or null.</summary>
    public XfmVModel XfmSrc { get; init; }

    /// <summary>The pline drawn by <see cref="Lux.DrawPline"/> that was hit, in the VModel's coordinates, or null.</summary>
    public Pline Pline { get; init; }

    public override string ToString() => $"{VModel} at {PtWorld}";
}
