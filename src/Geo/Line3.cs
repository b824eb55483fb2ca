namespace Geo3D;

/// <summary>A line (or ray, or segment) in 3D from Start to End.</summary>
public class Line3
{
    public Point3 Start, End;

    public Line3(Point3 start, Point3 end) { Start = start; End = end; }

    /// <summary>Line from start along dir (End = start + dir).</summary>
    public Line3(Point3 start, Vector3 dir) : this(start, start + dir) { }

    public override string ToString() => $"{Start}-{End}";
}
