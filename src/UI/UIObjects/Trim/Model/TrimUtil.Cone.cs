namespace Flux;

public static partial class TrimUtil
{
    /// <summary>A small cone marking a direction: its base circle about cs's origin in cs's YZ plane, its tip along
    /// cs's X axis; 20 pixels long at the view's present scale.</summary>
    public static Mesh3 MakeCone(CoordSystem cs)
    {
        const int n = 12;
        double len = 20 / Math.Max(Lux.UIScene?.PixelsPerMM ?? 1, 1e-9), r = len / 4;
        var m = new Mesh3();
        m.Pts.Add(new Point3(len, 0, 0));                   // 0: tip
        m.Pts.Add(Point3.Zero);                             // 1: base centre
        for (int i = 0; i < n; i++)
        {
            double a = 2 * Math.PI * i / n;
            m.Pts.Add(new Point3(0, r * Math.Cos(a), r * Math.Sin(a)));
        }
        for (int i = 0; i < n; i++)
        {
            int a = 2 + i, b = 2 + (i + 1) % n;
            m.Tris.AddRange([0, a, b, 1, b, a]);
        }
        m.Xform(cs.To());
        return m;
    }
}
