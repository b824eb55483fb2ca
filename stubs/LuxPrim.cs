// Renderer stand-in (part of Lux, see Lux.cs): one primitive that a VModel drew in a frame, kept in world
// coordinates so that picking can test it. Nothing is rendered.
using Flux;

namespace Lux;

/// <summary>Kind of a recorded primitive.</summary>
public enum EPrim
{
    /// <summary>Separate points (nodes, point markers).</summary>
    Points,
    /// <summary>Separate segments: points taken in pairs.</summary>
    Lines,
    /// <summary>Connected segments through all points.</summary>
    Strip,
    /// <summary>Connected segments, closed back to the first point.</summary>
    Loop,
    /// <summary>Filled closed polygon.</summary>
    Fill,
    /// <summary>Triangles: <see cref="Prim.Tris"/> index <see cref="Prim.Pts"/> by threes.</summary>
    Triangles,
    /// <summary>Text at <see cref="Prim.Pts"/>[0].</summary>
    Text,
    /// <summary>Circle of <see cref="Prim.PixelRadius"/> pixels around <see cref="Prim.Pts"/>[0].</summary>
    Disc,
}

/// <summary>A primitive recorded in a frame, with the VModel and pen that drew it.</summary>
public sealed class Prim
{
    public EPrim Kind;
    /// <summary>Points in world coordinates.</summary>
    public Point3[] Pts;
    /// <summary>Triangle corner indices (Triangles only).</summary>
    public int[] Tris;
    public VModel VM;
    public ELayer Layer;
    public Color32 Color;
    public ELType Linetype;
    public EMood Mood;
    /// <summary>Text of a Text primitive.</summary>
    public string Text;
    /// <summary>Size in pixels of screen-sized primitives (text height, disc radius, point marker).</summary>
    public double PixelRadius;
    /// <summary>The pline drawn, in the VModel's own coordinates (DrawPline/FillPline only).</summary>
    public Pline Pline;
    /// <summary>The drawing kind the caller asked for.</summary>
    public EDraw Draw;

    public override string ToString() => $"{Kind} {Pts.Length} pts by {VM?.GetType().Name} on {Layer}";
}
