namespace Flux;

/// <summary>Folds a flat drawing with straight bend lines into a sheet-metal model: the outline is cut along each
/// bend line into flanges (planes) and bend zones as wide as the bend's allowance (BendRule, from its radius and
/// K-factor), then, from the biggest flange, each bend turns the flange beyond it about the bend axis. Each plane
/// keeps its flat region as its shape, so its transform maps flat coordinates into the model. Holes go with the
/// flange that holds them whole; a hole across a bend notches its flanges and the zone's trims.</summary>
public static class SheetFolder
{
    public static Model3 Fold(Drawing2 dwg, double thickness)
    {
        var closed = dwg.E2PlinesStd.Select(a => a.Pline).Where(a => a.IsClosed && a.Area > 0).OrderByDescending(a => a.Area).ToList();
        if (closed.Count == 0 || !(thickness > 0)) return null;
        var outer = closed[0];
        var holes = closed.Skip(1).Where(h => h.Nodes.All(p => outer.Contains(p, 1e-6) != EContainment.No)).ToList();
        double big = 4 * (outer.Bound.Diagonal + 1);

        var flanges = new List<Pline> { outer };
        var bends = new List<Zone>();
        foreach (var bl in dwg.Bendlines.Where(a => a.Pts.Length >= 2 && Math.Abs(a.Angle) > 1e-9))
        {
            Point2 p0 = bl.Pts[0], p1 = bl.Pts[^1], c = new((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2);
            var d = (p1 - p0).Normalized();
            var n = new Vector2(-d.Y, d.X);
            double w = BendRule.Allowance(bl.Angle, bl.Radius, thickness, bl.KFactor);
            foreach (var piece in Clip(outer, Band(c, d, n, -w / 2, w / 2, p0.DistTo(p1) / 2)).ToList())   // a line across a notch: a bend per piece of its strip
            {
                var us = piece.Nodes.Select(p => (p - c).Dot(d)).ToList();
                var mid = c + d * ((us.Min() + us.Max()) / 2);
                double half = (us.Max() - us.Min()) / 2;
                var region = flanges.FirstOrDefault(a => a.Contains(mid, 1e-6) != EContainment.No) ?? flanges.FirstOrDefault(a => Clip(a, piece).Any());   // mid may fall in a notch ending in the zone
                if (region == null) continue;
                flanges.Remove(region);
                var cut = Cut(region, mid, d, n, w / 2, half).ToList();  // a bend line stopping short of the outline folds the region all across, its zone too
                if (cut.Count < 2 || cut.Any(a => a.Contains(mid) != EContainment.No))
                {   // ... as far as the outline's nearest crossings of the line beyond either end
                    var ts = outer.GetIntersections(p0, p1, true).Select(a => (a.Item1 - mid).Dot(d)).ToList();
                    double lo = ts.Where(t => t < 1e-6 - half).DefaultIfEmpty(-big).Max(), hi = ts.Where(t => t > half - 1e-6).DefaultIfEmpty(big).Min();
                    mid += d * ((lo + hi) / 2);
                    cut = Cut(region, mid, d, n, w / 2, half = (hi - lo) / 2).ToList();
                }
                flanges.AddRange(cut);
                var strip = Clip(outer, Band(mid, d, n, -w / 2, w / 2, half)).MaxBy(a => a.Area);
                if (strip != null) bends.Add(new Zone(bl, mid, d, n, w, strip));
            }
        }

        var model = new Model3();
        var placed = new Dictionary<Pline, E3Plane>();
        var baseShape = flanges.MaxBy(a => a.Area);
        var todo = new Queue<Pline>([baseShape]);
        placed[baseShape] = Plane(baseShape, holes, Matrix3.Identity, thickness, model);
        var used = new HashSet<Zone>();
        var sibs = new Queue<(Pline, E3Plane)>();
        while (todo.Count > 0 || sibs.Count > 0)
        {
            if (todo.Count == 0)
            {
                var (sib, at) = sibs.Dequeue();
                if (!placed.ContainsKey(sib)) { (placed[sib] = Plane(sib, holes, at.Xfm, thickness, model)).LinkTo(at); todo.Enqueue(sib); }
                continue;
            }
            var f = todo.Dequeue();
            var lee = placed[f];
            foreach (var z in bends.Where(a => !used.Contains(a)))
            {
                int side = Touches(f, z, 1) ? 1 : Touches(f, z, -1) ? -1 : 0;
                if (side == 0) continue;
                var fars = flanges.Where(a => a != f && Touches(a, z, -side)).ToList();   // a notch ending in the zone splits the flange beyond
                if (fars.Any(placed.ContainsKey)) continue;
                used.Add(z);
                foreach (var sib in flanges.Where(a => a != f && Touches(a, z, side))) sibs.Enqueue((sib, lee));   // ... or this side: the flange's other pieces, in its flat if no bend places them
                var y2 = z.N * -side;                      // across the bend, away from the leeward flange
                var d2 = new Vector2(y2.Y, -y2.X);         // so that d2 x y2 is +Z
                var b = z.Mid + z.N * (side * z.W / 2);
                var us = z.Strip.Nodes.Select(p => (p - b).Dot(d2)).ToList();
                var o2 = b + d2 * us.Min();
                var m = lee.Xfm;
                var socket = new CoordSystem((Point3) o2 * m, d2.ToVector3() * m, y2.ToVector3() * m);
                var flex = new E3Flex(socket, us.Max() - us.Min(), z.Line.Radius, z.Line.Angle, z.Line.Angle > 0, thickness, z.Line.KFactor)
                    { BendlineUID = z.Line.UID, IsPreBent = z.Line.IsPreBent, IsPostBent = z.Line.IsPostBent, IsCoining = z.Line.IsCoining };
                flex.Trims = [.. PlineBoolean.DoOperation(PlineBoolean.EOp.Subtraction, [z.Strip, .. holes]).Select(a => a.Xformed(Matrix2.Translation(-(Vector2) o2) * Matrix2.Rotation(-d2.Slope)))];
                model.Add(flex);
                flex.LinkTo(lee);
                var flatW = new CoordSystem((Point3) (o2 + y2 * z.W), d2.ToVector3(), y2.ToVector3());
                foreach (var far in fars)
                {
                    var wind = Plane(far, holes, Matrix3.To(flatW).GetInverse() * Matrix3.To(flex.GetTailCS()), thickness, model);
                    wind.LinkTo(flex);
                    placed[far] = wind;
                    todo.Enqueue(far);
                }
            }
        }
        return model;
    }

    record Zone(E2Bendline Line, Point2 Mid, Vector2 D, Vector2 N, double W, Pline Strip);

    static E3Plane Plane(Pline shape, List<Pline> holes, Matrix3 xfm, double t, Model3 model)
    {
        var inside = holes.Where(h => h.Discretize(PlineBoolean.ArcTol).All(p => shape.Contains(p, 1e-6) == EContainment.Yes)).ToList();
        var across = holes.Except(inside).Where(h => Clip(shape, h).Any()).ToList();   // a hole across a bend notches the flange
        if (across.Count > 0) shape = PlineBoolean.DoOperation(PlineBoolean.EOp.Subtraction, [shape, .. across]).MaxBy(a => a.Area);
        var plane = new E3Plane([shape, .. inside], xfm, t);
        model.Add(plane);
        return plane;
    }

    /// <summary>True if flange <paramref name="f"/> has an edge on the side <paramref name="side"/> border of the bend zone, along it.</summary>
    static bool Touches(Pline f, Zone z, int side)
    {
        double at = side * z.W / 2, tol = 1e-4;
        var (lo, hi) = (z.Strip.Nodes.Min(p => (p - z.Mid).Dot(z.D)), z.Strip.Nodes.Max(p => (p - z.Mid).Dot(z.D)));
        return f.Segs.Any(s => Math.Abs((s.A - z.Mid).Dot(z.N) - at) < tol && Math.Abs((s.B - z.Mid).Dot(z.N) - at) < tol
            && Math.Min(hi, Math.Max((s.A - z.Mid).Dot(z.D), (s.B - z.Mid).Dot(z.D))) - Math.Max(lo, Math.Min((s.A - z.Mid).Dot(z.D), (s.B - z.Mid).Dot(z.D))) > tol);
    }

    /// <summary>The pieces of the region on either side of the band within off of the line through mid along d, as long as the line (half either way).</summary>
    static IEnumerable<Pline> Cut(Pline region, Point2 mid, Vector2 d, Vector2 n, double off, double half)
        => PlineBoolean.DoOperation(PlineBoolean.EOp.Subtraction, [region, Band(mid, d, n, -off, off, half)]).Where(a => a.Area > 1e-6);

    static IEnumerable<Pline> Clip(Pline region, Pline band)
        => PlineBoolean.DoOperation(PlineBoolean.EOp.Intersection, [region, band]).Where(a => a.Area > 1e-6);

    /// <summary>The rectangle between the offsets a and b from the line through mid along d (normal n), reaching big either way along d.</summary>
    static Pline Band(Point2 mid, Vector2 d, Vector2 n, double a, double b, double big)
        => new Pline([mid + n * a - d * big, mid + n * a + d * big, mid + n * b + d * big, mid + n * b - d * big]).Close();
}
