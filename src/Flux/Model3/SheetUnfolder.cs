namespace Flux;

/// <summary>Lays a sheet-metal model flat: from the base plane, each bend's windward plane is placed beyond a bend
/// zone as wide as the bend's flat length (its allowance by <see cref="BendRule"/>), laid from its flex's trims, with a
/// bend line in the middle of the zone carrying the bend's angle, radius and K-factor. The flat outline is the union
/// of the planes and the bend zones; the planes' and zones' holes are kept. With own (the flat is to be the model's
/// part's drawing), each bend takes its bend line's UID, by which the bending finds it.</summary>
public static class SheetUnfolder
{
    public static Drawing2 Unfold(Model3 model, bool own = false)
    {
        var root = model.Baseplane;
        if (root == null) return null;
        var outlines = new List<Pline>();
        var holes = new List<Pline>();
        var bendlines = new List<E2Bendline>();
        var todo = new Queue<(E3Plane plane, Matrix2 toFlat)>([(root, Matrix2.Identity)]);
        var seen = new HashSet<E3Plane> { root };
        while (todo.Count > 0)
        {
            var (plane, g) = todo.Dequeue();
            outlines.Add(plane.TrueShape[0].Xformed(g));
            holes.AddRange(plane.TrueShape.Skip(1).Select(a => a.Xformed(g)));
            var inv = plane.InvXfm;
            foreach (var w in plane.Windward.OfType<E3Plane>().Where(seen.Add)) todo.Enqueue((w, g));   // a piece beside it (SheetLinks), in the same flat
            foreach (var flex in plane.Windward.OfType<E3Flex>())
            {
                var s = flex.Socket * inv;                                  // the socket in the plane's coordinates
                var o = ((Point2) s.Org) * g;
                var d = new Vector2(s.VecX.X, s.VecX.Y).Normalized() * g;
                var y = new Vector2(-d.Y, d.X);
                double w = flex.FlatLength, len = flex.Length, e = 1e-5;      // the zone overlaps its planes by e: their shapes keep 6 decimals
                var zone = Matrix2.Scaling(new Point2(0, w / 2), 1, (w + 2 * e) / w) * new Matrix2(d.X, d.Y, y.X, y.Y, o.X, o.Y);
                foreach (var t in flex.Trims) (t.Winding == EWinding.CCW ? outlines : holes).Add(t.Xformed(zone));
                var mid = o + y * (w / 2);
                bendlines.Add(new E2Bendline([mid, mid + d * len], (flex.IsUp ? 1 : -1) * flex.Spine.Angle, flex.Thickness, flex.Radius)
                    { KFactor = flex.KFactor, IsPreBent = flex.IsPreBent, IsPostBent = flex.IsPostBent, IsCoining = flex.IsCoining });
                if (own) flex.BendlineUID = bendlines[^1].UID;
                foreach (var wind in flex.Windward.OfType<E3Plane>().Where(seen.Add))
                {
                    var t = flex.GetTailCS() * wind.InvXfm;                 // the tail in the windward plane's coordinates
                    var ot = (Point2) t.Org;
                    var dt = new Vector2(t.VecX.X, t.VecX.Y);
                    var toFlat = Matrix2.Translation(-(Vector2) ot) * Matrix2.Rotation(d.Slope - dt.Slope) * Matrix2.Translation((Vector2) (o + y * w));
                    todo.Enqueue((wind, toFlat));
                }
            }
        }
        var dwg = new Drawing2();
        foreach (var p in PlineBoolean.DoOperation(PlineBoolean.EOp.Union, outlines)) dwg.Add(p);
        foreach (var h in holes) dwg.Add(h);
        foreach (var b in bendlines) dwg.Entities.Add(b);
        if (model.MirrorAfterUnfold)
        {
            dwg.XForm(Matrix2.HMirror);
            foreach (var b in bendlines) b.Angle = -b.Angle;
        }
        return dwg;
    }
}
