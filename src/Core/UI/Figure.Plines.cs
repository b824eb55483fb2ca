/*
 * Turns plines into the bytes of an au figure and reads them back. FromPlines drops null and empty
 * plines, then writes the extent, the pline count and, for each pline, its closed flag, its node
 * count and each node's point and curved flag, with centre and direction only for arcs. GetPlines
 * reads the same fields in the same order, so any change to one must be made to the other.
 */
namespace Flux;

/// <summary>Figures of plines (the au format): line drawings kept without a bitmap</summary>
public sealed partial class Figure
{
    /// <summary>A figure of the plines within the extent given (width and height are the extent's)</summary>
    public static Figure FromPlines(IEnumerable<Pline> plines, Bound2 extent)
    {
        var list = plines.Where(a => a != null && a.Count > 0).ToList();
        using var ms = new MemoryStream();
        using (var w = new BinaryWriter(ms))
        {
            w.Write(extent.XMin); w.Write(extent.YMin); w.Write(extent.XMax); w.Write(extent.YMax);
            w.Write(list.Count);
            foreach (var pl in list)
            {
                var segs = pl.Segs;
                w.Write(pl.IsClosed);
                // An open pline has one node more than it has segments: an open pline of 3
                // segments writes 4 nodes, a closed one 3.
                w.Write(pl.IsClosed ? segs.Count : segs.Count + 1);
                foreach (var s in segs)
                {
                    w.Write(s.A.X); w.Write(s.A.Y); w.Write(s.IsCurved);
                    if (s.IsCurved) { w.Write(s.Center.X); w.Write(s.Center.Y); w.Write(s.IsCCW); }
                }
                // The end node is written as straight, so the reader reads no arc data after it.
                if (!pl.IsClosed) { w.Write(segs[^1].B.X); w.Write(segs[^1].B.Y); w.Write(false); }
            }
        }
        // Stride is 0 because the constructor skips its row check for au; an extent 10.2 wide
        // gives a width of 11.
        return new Figure(EFmt.au, ms.ToArray(), (int)Math.Ceiling(extent.Width), (int)Math.Ceiling(extent.Height), 0);
    }

    /// <summary>The plines of an au figure and the extent they lie in</summary>
    public (List<Pline> Plines, Bound2 Extent) GetPlines()
    {
        // A bitmap figure gives no plines and an empty extent.
        if (Fmt != EFmt.au) return ([], Bound2.Empty);
        using var r = new BinaryReader(new MemoryStream(Data));
        var extent = new Bound2(r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
        var res = new List<Pline>();
        for (int n = r.ReadInt32(); n > 0; n--)
        {
            bool closed = r.ReadBoolean();
            var pl = new Pline();
            for (int k = r.ReadInt32(); k > 0; k--)
            {
                var pt = new Point2(r.ReadDouble(), r.ReadDouble());
                if (r.ReadBoolean()) pl.Add(pt, new Point2(r.ReadDouble(), r.ReadDouble()), r.ReadBoolean());
                else pl.Add(pt);
            }
            // A closed pline is closed only once all its nodes are in.
            res.Add(closed ? pl.Close() : pl);
        }
        return (res, extent);
    }
}
