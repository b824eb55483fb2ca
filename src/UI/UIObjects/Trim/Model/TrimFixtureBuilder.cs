namespace Flux;

/// <summary>Makes a trim fixture from the mounted part's meshes: evenly spaced rib plates each way, the top of each
/// following the lowest surface over it (bridged across holes), slotted halfway at the crossings (plates along X from
/// the top, plates along Y from the bottom).</summary>
public class TrimFixtureBuilder(TrimCAMSettings settings)
{
    /// <summary>Sample step along a plate's top</summary>
    public const double Step = 5;

    /// <summary>Per plate, the raw section of the part over it ("xsections": the top profile)</summary>
    public Dictionary<TrimFixturePlate, object> Dbg { get; } = [];

    public TrimFixture Build(IEnumerable<Mesh3> meshes, Matrix3 mountXfm)
    {
        mTris.Clear();
        foreach (var m in meshes)
            for (int t = 0; t + 2 < m.Tris.Count; t += 3)
                mTris.Add((m.Pts[m.Tris[t]] * mountXfm, m.Pts[m.Tris[t + 1]] * mountXfm, m.Pts[m.Tris[t + 2]] * mountXfm));
        var b = new Bound3(mTris.SelectMany(a => new[] { a.A, a.B, a.C }));
        var plates = new List<TrimFixturePlate>();
        if (b.IsEmpty) return new TrimFixture(b, settings, plates);
        double zb = b.ZMin - settings.MountOffset, w = settings.RibThickness, pad = settings.RibGridPadding;
        var ys = Spread(b.YMin, b.YMax, settings.PlatesAlongX);
        var xs = Spread(b.XMin, b.XMax, settings.PlatesAlongY);
        for (int i = 0; i < ys.Count; i++)
            plates.Add(MakePlate(true, i, ys[i], b.XMin - pad, b.XMax + pad, xs, zb, w));
        for (int i = 0; i < xs.Count; i++)
            plates.Add(MakePlate(false, i, xs[i], b.YMin - pad, b.YMax + pad, ys, zb, w));
        return new TrimFixture(b, settings, plates);
    }

    static List<double> Spread(double a, double b, int n) => [.. Enumerable.Range(0, n).Select(i => a + (i + 0.5) * (b - a) / n)];

    TrimFixturePlate MakePlate(bool alongX, int index, double at, double h0, double h1, List<double> crossings, double zb, double w)
    {
        var top = TopProfile(alongX, at, h0, h1, zb);
        var pl = new Pline();
        pl.Add(new Point2(h0, zb));
        if (!alongX)   // bottom edge with slots up to mid height
            foreach (var c in crossings)
            {   double mid = (zb + top(c)) / 2;
                pl.AddM(new Point2(c - w / 2, zb), new Point2(c - w / 2, mid), new Point2(c + w / 2, mid), new Point2(c + w / 2, zb));
            }
        pl.Add(new Point2(h1, zb));
        var hs = new List<double>();
        for (double h = h1; h > h0; h -= Step) hs.Add(h);
        hs.Add(h0);
        var slots = alongX ? crossings.OrderByDescending(a => a).ToList() : [];
        int k = 0;
        foreach (var h in hs)
        {
            while (k < slots.Count && slots[k] + w / 2 >= h)
            {   double c = slots[k++], mid = (zb + top(c)) / 2;
                pl.AddM(new Point2(c + w / 2, top(c + w / 2)), new Point2(c + w / 2, mid), new Point2(c - w / 2, mid), new Point2(c - w / 2, top(c - w / 2)));
            }
            if (!slots.Any(c => Math.Abs(h - c) <= w / 2)) pl.Add(new Point2(h, top(h)));
        }
        pl.Close();
        var plate = new TrimFixturePlate(alongX, index, at, pl);
        Dbg[plate] = new Dictionary<string, object> { ["xsections"] = new List<Pline> { new(hs.Select(h => new Point2(h, top(h)))) } };
        return plate;
    }

    /// <summary>The height of the plate's top at h: the lowest surface over the point, linear across holes, flat past
    /// the ends, the base plus MountOffset if nothing is over the plate</summary>
    Func<double, double> TopProfile(bool alongX, double at, double h0, double h1, double zb)
    {
        var known = new List<(double H, double Z)>();
        for (double h = h0; h <= h1 + 1e-9; h += Step / 2)
        {
            double z = LowestZ(alongX ? h : at, alongX ? at : h);
            if (!double.IsNaN(z)) known.Add((h, z));
        }
        if (known.Count == 0) return _ => zb + settings.MountOffset;
        return h => {
            if (h <= known[0].H) return known[0].Z;
            if (h >= known[^1].H) return known[^1].Z;
            int i = known.FindIndex(a => a.H >= h);
            var (a, c) = (known[i - 1], known[i]);
            return a.Z + (c.Z - a.Z) * (h - a.H) / (c.H - a.H);
        };
    }

    /// <summary>The lowest z of the triangles over (x, y) (NaN if none)</summary>
    double LowestZ(double x, double y)
    {
        double best = double.NaN;
        foreach (var (a, b, c) in mTris)
        {
            double d = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
            if (Math.Abs(d) < 1e-12) continue;
            double l1 = ((b.Y - c.Y) * (x - c.X) + (c.X - b.X) * (y - c.Y)) / d;
            double l2 = ((c.Y - a.Y) * (x - c.X) + (a.X - c.X) * (y - c.Y)) / d;
            double l3 = 1 - l1 - l2;
            if (l1 < -1e-9 || l2 < -1e-9 || l3 < -1e-9) continue;
            double z = l1 * a.Z + l2 * b.Z + l3 * c.Z;
            if (double.IsNaN(best) || z < best) best = z;
        }
        return best;
    }

    readonly List<(Point3 A, Point3 B, Point3 C)> mTris = [];
}
