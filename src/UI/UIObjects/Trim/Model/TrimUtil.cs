namespace Flux;

/// <summary>Helpers of the trimming views.</summary>
public static partial class TrimUtil
{
    /// <summary>The angle brought into (-π, π]</summary>
    public static double NormalizedSwivel(double angle)
    {
        double a = Math.IEEERemainder(angle, 2 * Math.PI);
        return a <= -Math.PI ? a + 2 * Math.PI : a;
    }

    /// <summary>Draws the twelve edges of the box bound, placed by xfm</summary>
    public static void DrawBoundBox(Bound3 bound, Matrix3 xfm)
    {
        if (bound.IsEmpty) return;
        var c = new Point3[8];
        for (int i = 0; i < 8; i++)
            c[i] = new Point3((i & 1) == 0 ? bound.XMin : bound.XMax, (i & 2) == 0 ? bound.YMin : bound.YMax, (i & 4) == 0 ? bound.ZMin : bound.ZMax) * xfm;
        int[] edges = [0, 1, 1, 3, 3, 2, 2, 0, 4, 5, 5, 7, 7, 6, 6, 4, 0, 4, 1, 5, 2, 6, 3, 7];
        Lux.Draw(EDraw.Segment, edges.Select(i => c[i]));
    }
}
