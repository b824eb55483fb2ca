namespace Flux;

/// <summary>An egg-crate fixture under a mounted trim part: rib plates along X and along Y, slotted into each other,
/// standing on a base plate MountOffset under the part's lowest point; each plate's top follows the part's underside.</summary>
public class TrimFixture
{
    internal TrimFixture(Bound3 mountBound, TrimCAMSettings s, List<TrimFixturePlate> plates)
    {
        MountBound = mountBound;
        Plates = plates;
        CountPlateX = plates.Count(a => a.AlongX);
        CountPlateY = plates.Count(a => !a.AlongX);
        MountOffset = s.MountOffset;
        mRib = s.RibThickness;
        mPad = s.RibGridPadding;
        mMargin = s.BasePlateMargin;
    }

    /// <summary>The part as mounted</summary>
    public Bound3 MountBound { get; }
    public List<TrimFixturePlate> Plates { get; }
    public int CountPlateX { get; }
    public int CountPlateY { get; }
    public double MountOffset { get; }

    /// <summary>The drawing of the i-th plate along X (or along Y), to cut from sheet</summary>
    public Drawing2 CreateFixtureDwg(int i, bool alongX)
    {
        var plate = Plates.Where(a => a.AlongX == alongX).ElementAt(i);
        return MakeDwg(plate.Contours);
    }

    /// <summary>The drawing of the base plate: its outline and a slot under each stretch of plate between crossings</summary>
    public Drawing2 EmitBasePlateDwg()
    {
        double m = mPad + mMargin;
        var plines = new List<Pline> { Pline.MakeRectangle(MountBound.XMin - m, MountBound.YMin - m, MountBound.XMax + m, MountBound.YMax + m) };
        var ys = Plates.Where(a => a.AlongX).Select(a => a.At).ToList();
        foreach (var p in Plates)
        {
            var (h0, h1) = p.AlongX ? (MountBound.XMin - mPad, MountBound.XMax + mPad) : (MountBound.YMin - mPad, MountBound.YMax + mPad);
            // plates along X run whole; plates along Y break where they cross them
            foreach (var (a, b) in Stretches(h0, h1, p.AlongX ? [] : ys.OrderBy(v => v).ToList(), mRib))
                plines.Add(p.AlongX ? Pline.MakeRectangle(a, p.At - mRib / 2, b, p.At + mRib / 2) : Pline.MakeRectangle(p.At - mRib / 2, a, p.At + mRib / 2, b));
        }
        return MakeDwg(plines);
    }

    /// <summary>[h0, h1] less a gap of width w (plus w) around each crossing</summary>
    static IEnumerable<(double, double)> Stretches(double h0, double h1, List<double> crossings, double w)
    {
        double a = h0;
        foreach (var c in crossings)
        {
            if (c - w > a) yield return (a, c - w);
            a = Math.Max(a, c + w);
        }
        if (h1 > a) yield return (a, h1);
    }

    static Drawing2 MakeDwg(IEnumerable<Pline> plines)
    {
        var dwg = new Drawing2();
        var layer = new Layer2("fplate", Color32.Blue, ELType.Normal, Layer2.EUse.Cut);
        dwg.Layers.Add(layer);
        foreach (var p in plines) dwg.Entities.Add(new E2Pline(p.Clone()) { Layer = layer });
        return dwg;
    }

    readonly double mRib, mPad, mMargin;
}
