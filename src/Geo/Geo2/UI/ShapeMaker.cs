namespace Flux;

/// <summary>Builds the standard shapes of the shape maker as polylines about the origin from their parameters (in the
/// order StdShapeEditor lists them: A long, B short, C edge, D diameter or corner radius, E angle in degrees, F radius,
/// G height), and repeats a shape in a pattern.</summary>
public static class ShapeMaker
{
    /// <summary>The shape about the origin, unturned; null for ShapeId.None.</summary>
    public static Pline Make(ShapeId id, double[] p)
    {
        double P(int i, double dflt = 0) => i < p.Length && p[i] > 0 ? p[i] : dflt;
        double c = P(0, 1), a = P(1, c), b = P(2, a), h = P(1, c);
        switch (id)
        {
        case ShapeId.Circle: return Pline.MakeCircle(Point2.Zero, P(0, 1) / 2);
        case ShapeId.Ellipse: return Ellipse(c / 2, a / 2);                         // axes C and A
        case ShapeId.Curve: return CircleSegment(c, Math.Max(P(1, c), c / 2));     // chord C, radius F
        case ShapeId.Curve2: return ArcSlot(P(0, 1) / 2, P(1, 60), P(2, 1), 1);    // centre-line D, sweep E, width
        case ShapeId.Curve2Mirror: return ArcSlot(P(0, 1) / 2, P(1, 60), P(2, 1), -1);
        case ShapeId.IPentagon: return Regular(5, c / (2 * Math.Sin(Math.PI / 5)), 90);
        case ShapeId.IHexagon: return OnEllipse(6, a / 2, P(0) / 2, 0);             // height G, width A
        case ShapeId.IHeptagon: return OnEllipse(7, a / 2, P(0) / 2, 90);
        case ShapeId.Heptagon: return OnEllipse(7, a / 2, P(0) / 2, -90);
        case ShapeId.IOctagon: return Chamfered(Rect(c, a), P(2, 0));               // C x A, chamfer B
        case ShapeId.Hexagon: return Poly(-c / 2, -h / 2, c / 2, -h / 2, c / 2 + h / 2 / Math.Sqrt(3), 0, c / 2, h / 2, -c / 2, h / 2, -c / 2 - h / 2 / Math.Sqrt(3), 0);
        case ShapeId.Dodecagon: return OnEllipse(12, c / 2, a / 2, 15);
        case ShapeId.RndDodecagon: return Rounded(OnEllipse(12, c / 2, a / 2, 15), P(2));
        case ShapeId.RndHexagon: return Rounded(LongHex(c, a, 60), P(2));           // C x A, corner radius B
        case ShapeId.RndHexFill: return Rounded(LongHex(c, a, 90 - P(2, 30)), a / 4); // C x A, end half-angle E
        case ShapeId.Pen: return Pen(c, c, P(1, 60), 0, false);
        case ShapeId.Pen60: return Pen(c, c, P(1, 60), 0, true);
        case ShapeId.PenTr: return Pen(c, c, P(1, 60), P(2), false);
        case ShapeId.PenTrH: return Pen(c, c / 2, P(1, 60), P(2), false);
        case ShapeId.Pen60Tr: return Pen(c, c, P(1, 60), P(2), true);
        case ShapeId.Br0Rad: return Sector(c, 0, P(1, 60), 0);                     // radius C, sweep E
        case ShapeId.Br0RadTr0: return Sector(c, Math.Min(P(2), c), P(1, 60), 0);  // apex cut at D
        case ShapeId.BrBr: return Sector(c, Math.Min(a, c), P(2, 10), 0);           // radii C and A, sweep E
        case ShapeId.BrBrTr: return Sector(c, Math.Min(a, c), P(2, 10), P(3));      // outer corners cut by D
        case ShapeId.GouKui: return Comma(c, false);
        case ShapeId.GouKuiMir: return Comma(c, true);
        case ShapeId.JiaJiao: return Poly(-c / 2, 0, c / 2, 0, 0, a);               // base C, height A
        case ShapeId.Helical: { double g = P(2, 1); return Poly(-c / 2, -g / 2, c / 2, -g / 2, c / 2 + a, g / 2, -c / 2 + a, g / 2); }
        case ShapeId.Helix: return Spiral(c / 2, P(1, 1));                         // outer size C, pitch D
        case ShapeId.XinJian24: case ShapeId.XinJian25: case ShapeId.XinJian26: case ShapeId.XinJian27:
        case ShapeId.XinJian28: case ShapeId.XinJian29: case ShapeId.XinJian30:
            return Profile(id, c, Math.Min(a, Math.Min(c, P(2, c)) / 3), P(2, c));  // width C, bar A, height G
        case ShapeId.XinJian31: { double g = Math.Max(P(1, c), c); return Rounded(Rect(c, g), c / 2); } // slot C x G
        case ShapeId.XinJian32: return Rounded(Rect(c, a), P(2));
        case ShapeId.XinJian33: return Chamfered(Rect(c, a), P(2));
        case ShapeId.XinJian34: return Keyhole(P(4, c / 3), a, c, P(2));           // circle D, slot A x C, corners gr5
        case ShapeId.XinJian35: return Rounded(Rect(c, a), P(4));
        case ShapeId.XinJian38: return Chamfered(Rect(c, a), P(4));
        case ShapeId.XinJian36: return Rounded(Cross(c, a, Math.Min(b, Math.Min(c, a))), P(3)); // arms C, A, width B
        case ShapeId.XinJian37: return HalfDisc(P(0, 1) / 2);
        case ShapeId.XinJian39: return Rounded(Poly(-c / 2, -P(1, c) / 2, c / 2, -P(1, c) / 2, 0, P(1, c) / 2), P(2));
        case ShapeId.XinJian40: return Rounded(Poly(-c / 2, 0, 0, -a / 2, c / 2, 0, 0, a / 2), P(2));
        default: return null;
        }
    }

    /// <summary>The shape placed by the description, repeated by the pattern (arguments as StdShapeEditor lists them,
    /// angles in degrees): a linear array (spacing, count, angle), a grid (rows, columns, row step, column step,
    /// angle), a circular array (radius, count, start angle; each copy turned with it) or an arc array (radius,
    /// count, spacing along the arc, start angle). Empty if the shape cannot be made.</summary>
    public static IEnumerable<Pline> MakePattern(StdShapeDesc sd, EPattern pattern, double[] a)
    {
        var shape = sd.MakePline();
        if (shape == null) yield break;
        double A(int i) => a != null && i < a.Length ? a[i] : 0;
        int N(int i) => Math.Max(1, (int) Math.Round(A(i)));
        switch (pattern)
        {
        case EPattern.LinearArray:
            for (int i = 0; i < N(1); i++)
                yield return shape.Xformed(Matrix2.Translation(Vector2.UnitVec(A(2).D2R()) * (i * A(0))));
            break;
        case EPattern.GridArray:
            for (int r = 0; r < N(0); r++)
                for (int k = 0; k < N(1); k++)
                    yield return shape.Xformed(Matrix2.Translation(k * A(3), r * A(2)) * Matrix2.Rotation(A(4).D2R()));
            break;
        case EPattern.CircularArray:
            for (int i = 0; i < N(1); i++)
                yield return shape.Xformed(Matrix2.Translation(A(0), 0) * Matrix2.Rotation(A(2).D2R() + i * 2 * Math.PI / N(1)));
            break;
        case EPattern.ArcArray:
            double step = A(0) > 0 ? A(2) / A(0) : 0;
            for (int i = 0; i < N(1); i++)
                yield return shape.Xformed(Matrix2.Translation(A(0), 0) * Matrix2.Rotation(A(3).D2R() + i * step));
            break;
        default:
            yield return shape;
            break;
        }
    }

    //--- Builders (all closed, counter-clockwise, about the origin)
    static Pline Poly(params double[] xy) => new Pline(Geo.P2(xy)).Close();
    static Pline Rect(double w, double h) => Pline.MakeRectangle(-w / 2, -h / 2, w / 2, h / 2);

    static Pline Regular(int n, double r, double startDeg)
        => new Pline(Enumerable.Range(0, n).Select(i => Point2.Zero.RadialMove(r, (startDeg + i * 360.0 / n).D2R()))).Close();

    static Pline OnEllipse(int n, double rx, double ry, double startDeg)
        => new Pline(Enumerable.Range(0, n).Select(i => (startDeg + i * 360.0 / n).D2R()).Select(t => new Point2(rx * Math.Cos(t), ry * Math.Sin(t)))).Close();

    /// <summary>A hexagon w x h pointed at its left and right ends, its slanted edges at ang degrees to the horizontal.</summary>
    static Pline LongHex(double w, double h, double ang)
    {
        double x = Math.Max(0, w / 2 - h / 2 / Math.Tan(ang.D2R()));
        return Poly(-x, -h / 2, x, -h / 2, w / 2, 0, x, h / 2, -x, h / 2, -w / 2, 0);
    }

    /// <summary>An ellipse as eight arcs through sixteen of its points.</summary>
    static Pline Ellipse(double rx, double ry)
    {
        var pts = Enumerable.Range(0, 17).Select(i => new Point2(rx * Math.Cos(i * Math.PI / 8), ry * Math.Sin(i * Math.PI / 8))).ToList();
        var pl = new Pline();
        for (int i = 0; i < 16; i += 2) pl.AddSeg(new Segment(pts[i], pts[i + 1], pts[i + 2]));
        return pl.Close();
    }

    /// <summary>The region between a chord and its minor arc, bulging up.</summary>
    static Pline CircleSegment(double chord, double r)
    {
        var cen = new Point2(0, -Math.Sqrt(Math.Max(0, r * r - chord * chord / 4)));
        return new Pline().Add(new Point2(-chord / 2, 0)).Add(new Point2(chord / 2, 0), cen, true).Close();
    }

    /// <summary>A slot of the given width along an arc of radius r and sweep (degrees) about the origin, centred on +Y
    /// (dir 1) or -Y (dir -1), with round ends.</summary>
    static Pline ArcSlot(double r, double sweep, double w, int dir)
    {
        double mid = dir * Math.PI / 2, a0 = mid - sweep.D2R() / 2, a1 = mid + sweep.D2R() / 2, ro = r + w / 2, ri = Math.Max(0, r - w / 2);
        Point2 P(double rad, double ang) => Point2.Zero.RadialMove(rad, ang);
        return new Pline()
            .Add(P(ro, a0), Point2.Zero, true).Add(P(ro, a1), P(r, a1), true).Add(P(ri, a1), Point2.Zero, false)
            .Add(P(ri, a0), P(r, a0), true).Close();
    }

    /// <summary>A pencil: body w x bodyH with a point of apex angle apex (degrees) on top (and below if both), the
    /// point cut flat at width tip.</summary>
    static Pline Pen(double w, double bodyH, double apex, double tip, bool both)
    {
        double tipH = (w / 2) / Math.Tan(Math.Clamp(apex, 1, 179).D2R() / 2), t = Math.Min(tip, w) / 2, cut = tipH * t / (w / 2);
        double y = bodyH / 2, top = y + tipH - cut;
        var pts = new List<double> { w / 2, -y, w / 2, y };
        pts.AddRange(t > 0 ? [t, top, -t, top] : [0, top]);
        pts.AddRange([-w / 2, y, -w / 2, -y]);
        if (both) pts.AddRange(t > 0 ? [-t, -top, t, -top] : [0, -top]);
        return Poly([.. pts]);
    }

    /// <summary>A ring sector between radii rIn and rOut over sweep degrees centred on +Y, its outer corners cut by chamfer.</summary>
    static Pline Sector(double rOut, double rIn, double sweep, double chamfer)
    {
        double a0 = Math.PI / 2 - sweep.D2R() / 2, a1 = Math.PI / 2 + sweep.D2R() / 2;
        double ch = Math.Min(chamfer, Math.Min(rOut - rIn, rOut * sweep.D2R() / 2) * 0.99), d = ch / rOut;
        Point2 P(double rad, double ang) => Point2.Zero.RadialMove(rad, ang);
        var pl = new Pline();
        if (rIn > 0) pl.Add(P(rIn, a0)); else pl.Add(Point2.Zero);
        if (ch > 0) pl.Add(P(rOut - ch, a0));
        pl.Add(P(rOut, a0 + d), Point2.Zero, true).Add(P(rOut, a1 - d));
        if (ch > 0) pl.Add(P(rOut - ch, a1));
        if (rIn > 0) pl.Add(P(rIn, a1), Point2.Zero, false);
        return pl.Close();
    }

    /// <summary>A comma: the upper half of a circle of diameter d, an outer tail arc of radius d down to below its right
    /// end and an inner arc back (mirrored: the tail to the other side).</summary>
    static Pline Comma(double d, bool mirror)
    {
        double r = d / 2;
        var pl = new Pline().Add(new Point2(r, 0), Point2.Zero, true).Add(new Point2(-r, 0), new Point2(r, 0), true)
            .Add(new Point2(r, -2 * r), new Point2(r, -r), false).Close();
        return mirror ? pl.Xform(Matrix2.HMirror).Reverse() : pl;
    }

    /// <summary>Orthogonal bar shapes w wide, h high with bars of thickness t: T, L, U, H, cross, Z and I.</summary>
    static Pline Profile(ShapeId id, double w, double t, double h)
    {
        double x = w / 2, y = h / 2, u = t / 2;
        return id switch
        {
            ShapeId.XinJian24 => Poly(-u, -y, u, -y, u, y - t, x, y - t, x, y, -x, y, -x, y - t, -u, y - t),
            ShapeId.XinJian25 => Poly(-x, -y, x, -y, x, -y + t, -x + t, -y + t, -x + t, y, -x, y),
            ShapeId.XinJian26 => Poly(-x, -y, x, -y, x, y, x - t, y, x - t, -y + t, -x + t, -y + t, -x + t, y, -x, y),
            ShapeId.XinJian27 => Poly(-x, -y, -x + t, -y, -x + t, -u, x - t, -u, x - t, -y, x, -y, x, y, x - t, y, x - t, u, -x + t, u, -x + t, y, -x, y),
            ShapeId.XinJian28 => Cross(w, h, t),
            ShapeId.XinJian29 => Poly(-x, -y, x, -y, x, -y + t, -u, -y + t, x, y - t, x, y, -x, y, -x, y - t, u, y - t, -x, -y + t),
            _ => Poly(-x, -y, x, -y, x, -y + t, u, -y + t, u, y - t, x, y - t, x, y, -x, y, -x, y - t, -u, y - t, -u, -y + t, -x, -y + t),
        };
    }

    static Pline Cross(double w, double h, double t)
    {
        double x = w / 2, y = h / 2, u = t / 2;
        return Poly(-u, -y, u, -y, u, -u, x, -u, x, u, u, u, u, y, -u, y, -u, u, -x, u, -x, -u, -u, -u);
    }

    /// <summary>A circle of diameter d with a slot of width w running length below its centre, the slot's end corners
    /// rounded by cornerR.</summary>
    static Pline Keyhole(double d, double w, double length, double cornerR)
    {
        double r = d / 2, u = Math.Min(w / 2, r * 0.99), y = Math.Sqrt(r * r - u * u), cr = Math.Clamp(cornerR, 0, Math.Max(0, Math.Min(u, length - y)));
        length = Math.Max(length, y + cr);
        var pl = new Pline().Add(new Point2(u, -y), Point2.Zero, true).Add(new Point2(-u, -y));
        if (cr > 0)
        {
            pl.Add(new Point2(-u, -length + cr), new Point2(-u + cr, -length + cr), true);
            if (u - cr > 1e-9) pl.Add(new Point2(-u + cr, -length));
            pl.Add(new Point2(u - cr, -length), new Point2(u - cr, -length + cr), true).Add(new Point2(u, -length + cr));
        }
        else pl.Add(new Point2(-u, -length)).Add(new Point2(u, -length));
        return pl.Close();
    }

    static Pline HalfDisc(double r) => new Pline().Add(new Point2(r, 0), Point2.Zero, true).Add(new Point2(-r, 0)).Close();

    /// <summary>A spiral of half circles about two centres pitch/2 apart, from the centre out to radius r: each turn
    /// lies pitch outside the one before (open).</summary>
    static Pline Spiral(double r, double pitch)
    {
        var pl = new Pline();
        var pt = new Point2(pitch / 2, 0);
        for (int i = 0; (i + 1) * pitch / 2 <= r + 1e-9 && i < 10000; i++)
        {
            var cen = i % 2 == 0 ? Point2.Zero : new Point2(pitch / 2, 0);
            pl.Add(pt, cen, true);
            pt = cen.RadialMove((i + 1) * pitch / 2, i % 2 == 0 ? Math.PI : 0);
        }
        return pl.Add(pt);
    }

    /// <summary>A polygon with every corner replaced by an arc of radius r (clamped to what the edges allow).</summary>
    static Pline Rounded(Pline poly, double r) => Corners(poly, r, true);

    /// <summary>A polygon with every corner cut by a chamfer of length d along each edge.</summary>
    static Pline Chamfered(Pline poly, double d) => Corners(poly, d, false);

    static Pline Corners(Pline poly, double size, bool round)
    {
        if (size <= 0) return poly;
        var pts = poly.Nodes.ToList();
        int n = pts.Count;
        var res = new Pline();
        for (int i = 0; i < n; i++)
        {
            Point2 p = pts[i], prev = pts[(i + n - 1) % n], next = pts[(i + 1) % n];
            Vector2 u1 = (prev - p).Normalized(), u2 = (next - p).Normalized();
            double half = Math.Acos(Math.Clamp(u1.Dot(u2), -1, 1)) / 2;
            double maxD = Math.Min(p.DistTo(prev), p.DistTo(next)) / 2;
            double d = round ? Math.Min(size / Math.Tan(half), maxD) : Math.Min(size, maxD);
            Point2 t1 = p + u1 * d, t2 = p + u2 * d;
            Vector2 v1 = p - prev, v2 = next - p;
            bool ccw = v1.X * v2.Y - v1.Y * v2.X > 0;
            if (t1.EQ(t2)) continue;
            if (round && half < Math.PI / 2 - 1e-9) res.AddSeg(new Segment(t1, p + (u1 + u2).Normalized() * (d / Math.Cos(half)), t2, ccw));
            else res.AddSeg(new Segment(t1, t2));
        }
        return res.Close();
    }
}
