using System.Globalization;
using System.Text.RegularExpressions;

namespace Geo;

/// <summary>An open or closed chain of lines and circular arcs. Each node may start an arc (its centre and
/// direction are kept on the node); segment i runs from node i to node i+1 (to node 0 for the closing segment).
/// A global lie is segment index + fraction along it.</summary>
public partial class Pline
{
    struct Node
    {
        public Point2 Pt, Center;
        public bool CCW;
        public Node(Point2 pt, Point2 center, bool ccw) { Pt = pt; Center = center; CCW = ccw; }
    }

    List<Node> mNodes = [];
    bool mClosed;

    public Pline() { }

    /// <summary>An open chain of lines through the points.</summary>
    public Pline(IEnumerable<Point2> pts) { foreach (var p in pts) Add(p); }

    /// <summary>A pline from an SVG-style path: M/L/H/V/A/Z, upper case absolute, lower case relative
    /// (A takes rx ry rotation large-arc sweep x y; sweep 1 runs counter-clockwise).</summary>
    public Pline(string path)
    {
        var tokens = Regex.Matches(path, @"[MLHVAZmlhvaz]|[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?").Select(m => m.Value).ToList();
        int i = 0;
        char cmd = 'M';
        Point2 cur = Point2.Zero;
        double Num() => double.Parse(tokens[i++], CultureInfo.InvariantCulture);
        while (i < tokens.Count)
        {
            if (char.IsLetter(tokens[i][0])) cmd = tokens[i++][0];
            bool rel = char.IsLower(cmd);
            Point2 Pt(double x, double y) => rel ? cur.Move(x, y) : new Point2(x, y);
            switch (char.ToUpper(cmd))
            {
                case 'M':
                case 'L': { double x = Num(), y = Num(); cur = Pt(x, y); Add(cur); if (cmd == 'M') cmd = 'L'; else if (cmd == 'm') cmd = 'l'; break; }
                case 'H': { double x = Num(); cur = rel ? cur.MoveX(x) : cur.WithX(x); Add(cur); break; }
                case 'V': { double y = Num(); cur = rel ? cur.MoveY(y) : cur.WithY(y); Add(cur); break; }
                case 'A':
                {
                    double r = Num(); Num(); Num();
                    bool large = Num() != 0, sweep = Num() != 0;
                    double x = Num(), y = Num();
                    var end = Pt(x, y);
                    r = Math.Max(r, cur.DistTo(end) / 2);
                    // centre left of cur->end for a minor ccw arc or a major cw one
                    var cen = Flux.Geo.Get2PCircleCenter(cur, end, r, large == sweep);
                    if (mNodes.Count == 0) Add(cur);
                    var n = mNodes[^1]; n.Center = cen; n.CCW = sweep; mNodes[^1] = n;
                    cur = end; Add(cur);
                    break;
                }
                case 'Z':
                    if (mNodes.Count > 1 && mNodes[^1].Pt.EQ(mNodes[0].Pt) && mNodes[^1].Center.IsNil) mNodes.RemoveAt(mNodes.Count - 1);
                    mClosed = true;
                    break;
                default: i++; break;
            }
        }
    }

    /// <summary>True for the outer contour of a part (set by whoever sorts the contours).</summary>
    public bool IsOuter { get; set; }

    /// <summary>Closing drops a last node equal to the first; opening keeps the closing segment, ending the
    /// chain back at its first point (so a circle stays whole).</summary>
    public bool IsClosed
    {
        get => mClosed;
        set
        {
            if (value == mClosed) return;
            if (value) Close();
            else { mNodes.Add(new Node(mNodes[0].Pt, Point2.Nil, false)); mClosed = false; }
        }
    }

    public bool IsOpen { get => !mClosed; set => IsClosed = !value; }

    /// <summary>Number of segments.</summary>
    public int Count => mNodes.Count == 0 ? 0 : mClosed ? mNodes.Count : mNodes.Count - 1;

    public Segment this[int i] => GetSeg(i);

    public IReadOnlyList<Segment> Segs => Enumerable.Range(0, Count).Select(GetSeg).ToList();

    public IEnumerable<Point2> Nodes => mNodes.Select(n => n.Pt);

    /// <summary>First point.</summary>
    public Point2 P1 => mNodes.Count == 0 ? Point2.Nil : mNodes[0].Pt;

    /// <summary>End point (the first point again for a closed pline).</summary>
    public Point2 P2 => mNodes.Count == 0 ? Point2.Nil : mClosed ? mNodes[0].Pt : mNodes[^1].Pt;

    /// <summary>An open pline of one straight segment.</summary>
    public bool IsLine => !mClosed && Count == 1 && !GetSeg(0).IsCurved;

    public bool HasCurves => Segs.Any(s => s.IsCurved);

    /// <summary>The standard shape this pline is, if any.</summary>
    public ShapeDesc ShapeDesc => ShapeDesc.Of(this);

    /// <summary>A closed pline that is one full circle, or arcs all on one circle.</summary>
    public bool IsCircle
    {
        get
        {
            if (!mClosed || Count == 0) return false;
            var s0 = GetSeg(0);
            return Segs.All(s => s.IsCurved && s.IsCCW == s0.IsCCW && s.IsExtensionOf(s0));
        }
    }

    Segment GetSeg(int i)
    {
        int n = mNodes.Count;
        if (i < 0 || i >= Count) throw new ArgumentOutOfRangeException(nameof(i));
        var a = mNodes[i];
        var b = mNodes[(i + 1) % n];
        return a.Center.IsNil ? new Segment(a.Pt, b.Pt) : new Segment(a.Pt, a.Center, b.Pt, a.CCW);
    }

    public Point2 GetNode(int i) => mNodes[((i % mNodes.Count) + mNodes.Count) % mNodes.Count].Pt;

    // ---- building ----

    /// <summary>Adds a node; the segment from it onward is a line.</summary>
    public Pline Add(Point2 pt) { mNodes.Add(new Node(pt, Point2.Nil, false)); return this; }

    /// <summary>Adds a node from which an arc about center starts (counter-clockwise if ccw).</summary>
    public Pline Add(Point2 pt, Point2 center, bool ccw) { mNodes.Add(new Node(pt, center, ccw)); return this; }

    /// <summary>Adds several line nodes.</summary>
    public Pline AddM(params Point2[] pts) { foreach (var p in pts) Add(p); return this; }

    /// <summary>Appends a segment by its start: the start becomes a node (unless the chain already ends there) from which
    /// the segment runs; its end is the next one's start (an open chain's last end is added as a point).</summary>
    public Pline Add(Segment s)
    {
        if (s.IsCircle && mNodes.Count == 0)
        {
            mNodes.Add(new Node(s.A, s.Center, s.IsCCW));
            mClosed = true;
            return this;
        }
        if (mNodes.Count == 0 || !mNodes[^1].Pt.EQ(s.A)) mNodes.Add(new Node(s.A, Point2.Nil, false));
        var last = mNodes[^1];
        last.Center = s.IsCurved ? s.Center : Point2.Nil; last.CCW = s.IsCCW;
        mNodes[^1] = last;
        return this;
    }

    /// <summary>Appends a segment: its start becomes a node (unless the chain already ends there) and its end the last node.</summary>
    internal Pline AddSeg(Segment s) => s.IsCircle && mNodes.Count == 0 ? Add(s) : Add(s).Add(s.B);

    /// <summary>Closes the chain (a last node equal to the first is dropped).</summary>
    public Pline Close()
    {
        if (mNodes.Count > 1 && mNodes[^1].Pt.EQ(mNodes[0].Pt)) mNodes.RemoveAt(mNodes.Count - 1);
        mClosed = true;
        return this;
    }

    public Pline Clone() => new() { mNodes = [.. mNodes], mClosed = mClosed, IsOuter = IsOuter };

    /// <summary>Runs the other way round (arcs flip direction).</summary>
    public Pline Reverse()
    {
        var segs = Segs.Select(s => s.Reversed()).Reverse().ToList();
        bool closed = mClosed;
        if (closed && segs.Count == 1 && segs[0].IsCircle)
        {
            var n = mNodes[0]; n.CCW = !n.CCW; mNodes[0] = n;
            return this;
        }
        mNodes.Clear(); mClosed = false;
        foreach (var s in segs) AddSeg(s);
        if (closed) Close();
        return this;
    }

    /// <summary>Makes node idx of a closed pline the first one.</summary>
    public Pline Roll(int idx)
    {
        if (!mClosed || mNodes.Count == 0) return this;
        idx = ((idx % mNodes.Count) + mNodes.Count) % mNodes.Count;
        mNodes = [.. mNodes.Skip(idx), .. mNodes.Take(idx)];
        return this;
    }

    // ---- factories ----

    public static Pline MakeLine(Point2 a, Point2 b) => new Pline().Add(a).Add(b);
    public static Pline MakeLine(double x0, double y0, double x1, double y1) => MakeLine(new Point2(x0, y0), new Point2(x1, y1));

    /// <summary>The arc from a about center to b.</summary>
    public static Pline MakeArc(Point2 a, Point2 center, Point2 b, bool ccw) => new Pline().Add(a, center, ccw).Add(b);

    /// <summary>The arc from a through mid to b (a line if they are in line).</summary>
    public static Pline MakeArc(Point2 a, Point2 mid, Point2 b) => new Pline().AddSeg(new Segment(a, mid, b));

    /// <summary>The arc from a, leaving it in direction tangentAngle, to b.</summary>
    public static Pline MakeArc(Point2 a, double tangentAngle, Point2 b)
    {
        var t = Vector2.UnitVec(tangentAngle);
        var chord = b - a;
        double cross = t.X * chord.Y - t.Y * chord.X;
        if (Math.Abs(cross) < 1e-12 * Math.Max(1, chord.Length)) return MakeLine(a, b);
        // centre on the normal at a, equidistant from a and b
        var nrm = new Vector2(-t.Y, t.X);
        double s = chord.Dot(chord) / (2 * nrm.Dot(chord));
        return MakeArc(a, a + nrm * s, b, cross > 0);
    }

    /// <summary>A closed full circle (one segment, starting at angle 0, counter-clockwise).</summary>
    public static Pline MakeCircle(Point2 center, double r)
    {
        var pl = new Pline();
        pl.mNodes.Add(new Node(center.Move(r, 0), center, true));
        pl.mClosed = true;
        return pl;
    }

    /// <summary>The circle through three points (null if they are in line).</summary>
    public static Pline MakeCircle(Point2 a, Point2 b, Point2 c)
    {
        var cen = Flux.Geo.Get3PCircleCenter(a, b, c);
        return cen.IsNil ? null : MakeCircle(cen, cen.DistTo(a));
    }

    /// <summary>Closed counter-clockwise rectangle.</summary>
    public static Pline MakeRectangle(double x0, double y0, double x1, double y1)
        => MakeRectangle(new Bound2(x0, y0, x1, y1));

    public static Pline MakeRectangle(Bound2 b)
        => new Pline().AddM(b.GetCorner(0), b.GetCorner(1), b.GetCorner(2), b.GetCorner(3)).Close();

    // ---- queries ----

    /// <summary>Area with sign: positive when counter-clockwise (closing segment implied for open plines).</summary>
    public double SignedArea
    {
        get
        {
            double a = 0;
            int n = mNodes.Count;
            for (int i = 0; i < n; i++)
            {
                Point2 p = mNodes[i].Pt, q = mNodes[(i + 1) % n].Pt;
                a += (p.X * q.Y - q.X * p.Y) / 2;
            }
            foreach (var s in Segs)
                if (s.IsCurved)
                {
                    double t = s.AngularSpan, r = s.Radius;
                    a += r * r / 2 * (t - Math.Sin(t));
                }
            return a;
        }
    }

    /// <summary>Enclosed area (not signed; see <see cref="Winding"/>).</summary>
    public double Area => mClosed ? Math.Abs(SignedArea) : 0;

    public EWinding Winding
    {
        get
        {
            double a = SignedArea;
            return !mClosed || Math.Abs(a) < 1e-12 ? EWinding.None : a > 0 ? EWinding.CCW : EWinding.CW;
        }
    }

    public double Perimeter => Segs.Sum(s => s.Length);

    /// <summary>Exact bound, arcs included.</summary>
    public Bound2 Bound
    {
        get
        {
            var b = Bound2.Empty;
            foreach (var n in mNodes) b.Union(n.Pt);
            foreach (var s in Segs)
                if (s.IsCurved)
                    foreach (var lie in s.GetInteriorQuadrantLies()) b.Union(s.GetPointAt(lie));
            if (IsCircle && Count == 1)
            {
                var s = GetSeg(0);
                b.Union(new Bound2(s.Center.Move(-s.Radius, -s.Radius), s.Center.Move(s.Radius, s.Radius)));
            }
            return b;
        }
    }

    public Bound2 ExactBound => Bound;

    public double DistTo(Point2 pt) => Count == 0 ? (mNodes.Count == 1 ? pt.DistTo(mNodes[0].Pt) : double.MaxValue) : Segs.Min(s => s.DistTo(pt, false));

    public int GetClosestSeg(Point2 pt)
    {
        int best = -1; double bd = double.MaxValue;
        for (int i = 0; i < Count; i++) { double d = GetSeg(i).DistTo(pt, false); if (d < bd) { bd = d; best = i; } }
        return best;
    }

    public Point2 GetClosestPoint(Point2 pt, out int seg)
    {
        seg = GetClosestSeg(pt);
        return seg < 0 ? P1 : GetSeg(seg).GetClosestPoint(pt);
    }

    public int GetClosestNode(Point2 pt) => GetClosestNode(pt, out _);

    public int GetClosestNode(Point2 pt, out double dist)
    {
        int best = -1; dist = double.MaxValue;
        for (int i = 0; i < mNodes.Count; i++) { double d = pt.DistTo(mNodes[i].Pt); if (d < dist) { dist = d; best = i; } }
        return best;
    }

    /// <summary>The global lie (segment index + fraction) of the closest point.</summary>
    public double GetLie(Point2 pt)
    {
        int i = GetClosestSeg(pt);
        return i < 0 ? 0 : i + Math.Clamp(GetSeg(i).GetLie(GetSeg(i).GetClosestPoint(pt)), 0, 1);
    }

    void SplitLie(double lie, out int i, out double f)
    {
        i = (int)Math.Floor(lie);
        if (i >= Count) i = Count - 1;
        if (i < 0) i = 0;
        f = lie - i;
    }

    public Point2 GetPointAt(double lie)
    {
        if (Count == 0) return P1;
        SplitLie(lie, out int i, out double f);
        return GetSeg(i).GetPointAt(f);
    }

    /// <summary>Unit normal at a global lie, pointing right of the direction of travel (outward for a
    /// counter-clockwise contour).</summary>
    public Vector2 GetNormalAt(double lie)
    {
        SplitLie(lie, out int i, out double f);
        return Vector2.UnitVec(GetSeg(i).GetSlopeAt(f) - Math.PI / 2);
    }

    /// <summary>Turn at node i from the incoming to the outgoing direction, -pi..pi, positive for a left turn
    /// (0 at the ends of an open pline).</summary>
    public double GetTurnAngle(int i)
    {
        int n = mNodes.Count;
        i = ((i % n) + n) % n;
        if (!mClosed && (i == 0 || i >= Count)) return 0;
        var sIn = GetSeg((i - 1 + Count) % Count);
        var sOut = GetSeg(i % Count);
        return Flux.Geo.NormalizeAngle(sOut.GetSlopeAt(0) - sIn.GetSlopeAt(1));
    }

    /// <summary>Quick inside test of a closed pline (points on the boundary may go either way).</summary>
    public bool QContains(Point2 pt) => mClosed && Inside(pt);

    /// <summary>Where pt lies: on the boundary (within tol), inside or outside.</summary>
    public EContainment Contains(Point2 pt, double tol = 0)
    {
        if (DistTo(pt) <= Math.Max(tol, GeoTol.Eps)) return EContainment.On;
        return mClosed && Inside(pt) ? EContainment.Yes : EContainment.No;
    }

    // Crossing parity of the chord polygon, flipped once for each arc's circular segment (the region between
    // chord and arc) that holds the point: exact for arcs.
    bool Inside(Point2 pt)
    {
        bool inside = false;
        int n = mNodes.Count;
        for (int i = 0, j = n - 1; i < n; j = i++)
        {
            Point2 a = mNodes[j].Pt, b = mNodes[i].Pt;
            if ((a.Y > pt.Y) != (b.Y > pt.Y) && pt.X < (b.X - a.X) * (pt.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
        }
        foreach (var s in Segs)
        {
            if (!s.IsCurved || pt.DistTo(s.Center) >= s.Radius) continue;
            if (s.IsCircle) { inside = !inside; continue; }
            if (pt.Side(s.A, s.B) == s.Midpoint.Side(s.A, s.B)) inside = !inside;
        }
        return inside;
    }

    /// <summary>Points where the line a-b (or the infinite line, if infinite) crosses this pline, with the
    /// index of the segment crossed.</summary>
    public List<(Point2, int)> GetIntersections(Point2 a, Point2 b, bool infinite)
    {
        var line = new Segment(a, b);
        var res = new List<(Point2, int)>();
        for (int i = 0; i < Count; i++)
            foreach (var p in GetSeg(i).GetIntersections(line, infinite))
                res.Add((p, i));
        return res;
    }

    /// <summary>Points along the pline with arcs split so that no chord strays more than tol from the arc
    /// (and, if maxStep > 0, no step is longer than maxStep). A closed pline's first point is not repeated.</summary>
    public List<Point2> Discretize(double tol, double maxStep = 0)
    {
        var res = new List<Point2>();
        if (mNodes.Count == 0) return res;
        res.Add(P1);
        foreach (var s in Segs)
        {
            int k = 1;
            if (s.IsCurved)
            {
                double r = s.Radius, span = Math.Abs(s.AngularSpan);
                double step = tol > 0 && tol < r ? 2 * Math.Acos(1 - tol / r) : Math.PI / 2;
                k = Math.Max(1, (int)Math.Ceiling(span / step));
                if (s.IsCircle) k = Math.Max(k, 3);
            }
            if (maxStep > 0) k = Math.Max(k, (int)Math.Ceiling(s.Length / maxStep));
            for (int j = 1; j <= k; j++) res.Add(s.GetPointAt((double)j / k));
        }
        if (mClosed && res.Count > 1) res.RemoveAt(res.Count - 1);
        return res;
    }

    /// <summary>The pline with its arcs replaced by lines within tol.</summary>
    public Pline DiscretizeP(double tol)
    {
        var pl = new Pline(Discretize(tol)) { IsOuter = IsOuter };
        if (mClosed) pl.Close();
        return pl;
    }

    // ---- editing ----

    public Pline Move(double dx, double dy) => Xform(Matrix2.Translation(dx, dy));
    public Pline Move(Vector2 v) => Move(v.X, v.Y);
    public Pline Rotate(double ang) => Xform(Matrix2.Rotation(ang));
    public Pline Rotate(Point2 center, double ang) => Xform(Matrix2.Rotation(center, ang));

    /// <summary>Transforms this pline in place (a mirroring transform flips the arcs) and returns it.</summary>
    public Pline Xform(Matrix2 m)
    {
        if (m == null) return this;
        bool flip = m.Determinant < 0;
        for (int i = 0; i < mNodes.Count; i++)
        {
            var n = mNodes[i];
            n.Pt *= m;
            if (!n.Center.IsNil) { n.Center *= m; if (flip) n.CCW = !n.CCW; }
            mNodes[i] = n;
        }
        return this;
    }

    /// <summary>A transformed copy.</summary>
    public Pline Xformed(Matrix2 m) => Clone().Xform(m);

    /// <summary>The part between global lies a and b. With wrap, a closed pline is followed through its start
    /// when b is before a; skipTiny drops pieces shorter than the tolerance; reversed returns it backwards.</summary>
    public Pline Slice(double a, double b, bool wrap = true, bool skipTiny = true, bool reversed = false)
    {
        var res = new Pline();
        int n = Count;
        if (n == 0) return res;
        a = Math.Clamp(a, 0, n); b = Math.Clamp(b, 0, n);
        if (b < a && !(wrap && mClosed)) (a, b) = (b, a);
        double end = b < a ? b + n : b;
        double lie = a;
        while (lie < end - 1e-12)
        {
            int i = (int)Math.Floor(lie + 1e-12);
            double segEnd = Math.Min(i + 1, end);
            var s = GetSeg(i % n);
            double f0 = lie - i, f1 = segEnd - i;
            var p0 = s.GetPointAt(f0); var p1 = s.GetPointAt(f1);
            var piece = s.IsCurved ? new Segment(p0, s.Center, p1, s.IsCCW) : new Segment(p0, p1);
            if (s.IsCircle && f0 <= 1e-12 && f1 >= 1 - 1e-12) piece.SetCircle(true);
            if (!skipTiny || piece.Length > GeoTol.Eps) res.AddSeg(piece);
            lie = segEnd;
        }
        if (res.mNodes.Count == 0) res.Add(GetPointAt(a));
        return reversed ? res.Reverse() : res;
    }

    /// <summary>Replaces the part of this pline between the ends of detour (which must lie on it) by detour.
    /// For a closed pline the part dropped is the one nearer to discard. Null if the ends are not on the pline.</summary>
    public Pline Detoured(Pline detour, Point2 discard)
    {
        if (detour == null || detour.Count == 0 || Count == 0) return null;
        double tol = 1e-3;
        if (DistTo(detour.P1) > tol || DistTo(detour.P2) > tol) return null;
        double la = GetLie(detour.P1), lb = GetLie(detour.P2);
        if (mClosed)
        {
            // Keep b -> a, bridged a -> b by detour; or keep a -> b, bridged b -> a by detour reversed.
            var dropAB = Slice(la, lb);
            var dropBA = Slice(lb, la);
            bool dropFirst = dropAB.DistTo(discard) <= dropBA.DistTo(discard);
            var res = dropFirst ? detour.Clone() : detour.Clone().Reverse();
            var keep = dropFirst ? dropBA : dropAB;
            foreach (var s in keep.Segs) res.AddSeg(s);
            res.Close();
            res.IsOuter = IsOuter;
            return res.Cleanup(false, 0);
        }
        var d = detour.Clone();
        if (la > lb) { (la, lb) = (lb, la); d.Reverse(); }
        var r = la > 0 ? Slice(0, la) : new Pline();
        foreach (var s in d.Segs) r.AddSeg(s);
        if (lb < Count) foreach (var s in Slice(lb, Count).Segs) r.AddSeg(s);
        return r.Cleanup(false, 0);
    }

    /// <summary>The pline with segment idx replaced by seg; where the chain no longer joins it falls apart
    /// into several plines.</summary>
    public Pline[] SegReplaced(int idx, Segment seg)
    {
        var segs = Segs.ToList();
        segs[idx] = seg;
        int n = segs.Count;
        var breaks = new List<int>();
        for (int i = 0; i < n; i++)
        {
            if (i == n - 1 && !mClosed) break;
            if (!segs[i].B.EQ(segs[(i + 1) % n].A)) breaks.Add(i);
        }
        var res = new List<Pline>();
        if (mClosed && breaks.Count == 0)
        {
            var pl = new Pline { IsOuter = IsOuter };
            foreach (var s in segs) pl.AddSeg(s);
            res.Add(pl.Close());
            return [.. res];
        }
        int start = mClosed ? breaks[0] + 1 : 0;
        var cur = new Pline();
        for (int k = 0; k < n; k++)
        {
            int i = (start + k) % n;
            cur.AddSeg(segs[i]);
            if (breaks.Contains(i)) { res.Add(cur); cur = new Pline(); }
        }
        if (cur.mNodes.Count > 0) res.Add(cur);
        return [.. res];
    }

    /// <summary>True if other can be appended: both open and other starting where this one ends.</summary>
    public bool CanAppend(Pline other, double tol = GeoTol.Eps)
        => other != null && !mClosed && !other.mClosed && mNodes.Count > 0 && other.mNodes.Count > 0 && P2.EQ(other.P1, tol);

    /// <summary>Appends other if it starts within tol of this end, or within maxGap (bridged by a line).</summary>
    public bool TryAppend(Pline other, double maxGap, double tol = GeoTol.Eps)
    {
        if (other == null || mClosed || other.mClosed || other.mNodes.Count == 0) return false;
        if (mNodes.Count > 0 && !P2.EQ(other.P1, tol) && P2.DistTo(other.P1) > maxGap) return false;
        if (mNodes.Count > 0 && P2.EQ(other.P1, tol))
        {
            var last = mNodes[^1];
            mNodes.RemoveAt(mNodes.Count - 1);
            var first = other.mNodes[0];
            mNodes.Add(new Node(last.Pt, first.Center, first.CCW));
            mNodes.AddRange(other.mNodes.Skip(1));
        }
        else mNodes.AddRange(other.mNodes);
        return true;
    }

    /// <summary>Drops zero-length segments and, if merge, joins consecutive lines in line and arcs on one
    /// circle. Works in place and returns this.</summary>
    public Pline Cleanup(bool merge = true, double tol = 0)
    {
        if (tol <= 0) tol = GeoTol.Eps;
        if (IsCircle && Count == 1) return this;
        var segs = Segs.Where(s => s.IsCircle || s.Length > tol).ToList();
        bool changed = true;
        while (merge && changed && segs.Count > 1)
        {
            changed = false;
            int m = segs.Count;
            for (int i = 0; i < m && segs.Count > 1; i++)
            {
                if (i == m - 1 && !mClosed) break;
                int j = (i + 1) % segs.Count;
                if (j == i) break;
                var s = segs[i]; var t = segs[j];
                if (!s.B.EQ(t.A, tol)) continue;
                Segment? joined = null;
                if (!s.IsCurved && !t.IsCurved && t.B.DistToLine(s.A, s.B) <= tol && (t.B - s.A).Dot(s.B - s.A) > 0
                    && Math.Cos(t.Slope - s.Slope) > 0)
                    joined = new Segment(s.A, t.B);
                else if (s.IsCurved && t.IsCurved && s.IsCCW == t.IsCCW && s.IsExtensionOf(t, tol)
                         && Math.Abs(s.AngularSpan + t.AngularSpan) < 2 * Math.PI - 1e-9)
                    joined = new Segment(s.A, s.Center, t.B, s.IsCCW);
                if (joined == null) continue;
                segs[i] = joined.Value;
                segs.RemoveAt(j);
                if (j < i) i--;
                changed = true;
                m = segs.Count;
            }
        }
        bool closed = mClosed;
        var first = P1;
        mNodes.Clear(); mClosed = false;
        foreach (var s in segs) AddSeg(s);
        if (mNodes.Count == 0) Add(first);
        if (closed) Close();
        return this;
    }

    /// <summary>Splits a self-crossing pline into pieces that do not cross themselves (closed loops, plus the
    /// open remainder of an open pline).</summary>
    public IEnumerable<Pline> CleanupLoops()
    {
        var work = new List<List<Segment>> { Segs.ToList() };
        var closedFlags = new List<bool> { mClosed };
        var res = new List<Pline>();
        while (work.Count > 0)
        {
            var segs = work[^1]; bool closed = closedFlags[^1];
            work.RemoveAt(work.Count - 1); closedFlags.RemoveAt(closedFlags.Count - 1);
            if (!FindCrossing(segs, closed, out int i, out int j, out Point2 x))
            {
                var pl = new Pline { IsOuter = IsOuter };
                foreach (var s in segs) pl.AddSeg(s);
                if (closed) pl.Close();
                if (pl.Count > 0) res.Add(pl);
                continue;
            }
            // loop: from x along seg i .. seg j back to x; rest: start .. x on seg i, x on seg j .. end
            var loop = new List<Segment>();
            AddPart(loop, segs[i], x, segs[i].B);
            for (int k = i + 1; k < j; k++) loop.Add(segs[k]);
            AddPart(loop, segs[j], segs[j].A, x);
            var rest = new List<Segment>();
            for (int k = 0; k < i; k++) rest.Add(segs[k]);
            AddPart(rest, segs[i], segs[i].A, x);
            AddPart(rest, segs[j], x, segs[j].B);
            for (int k = j + 1; k < segs.Count; k++) rest.Add(segs[k]);
            work.Add(loop); closedFlags.Add(true);
            work.Add(rest); closedFlags.Add(closed);
        }
        return res;
    }

    static void AddPart(List<Segment> list, Segment s, Point2 a, Point2 b)
    {
        if (a.EQ(b)) return;
        list.Add(s.IsCurved ? new Segment(a, s.Center, b, s.IsCCW) : new Segment(a, b));
    }

    static bool FindCrossing(List<Segment> segs, bool closed, out int i, out int j, out Point2 x)
    {
        int n = segs.Count;
        for (i = 0; i < n; i++)
            for (j = i + 1; j < n; j++)
            {
                bool adjacent = j == i + 1 || (closed && i == 0 && j == n - 1);
                foreach (var p in segs[i].GetIntersections(segs[j]))
                {
                    // skip the shared node of neighbours
                    if (adjacent && ((j == i + 1 && p.EQ(segs[i].B)) || (closed && i == 0 && j == n - 1 && p.EQ(segs[i].A)))) continue;
                    x = p;
                    return true;
                }
            }
        i = j = -1; x = Point2.Nil;
        return false;
    }

    /// <summary>The pline moved sideways by dist, positive to the left of the direction of travel (inward for a
    /// counter-clockwise contour). Corners that open up are rounded with arcs about the original node, corners that
    /// close are trimmed; segments that vanish are dropped, and the result is split into its non-crossing loops.</summary>
    public IEnumerable<Pline> Offset(double dist)
    {
        if (Count == 0) return [];
        if (IsCircle && Count == 1)
        {
            var c = GetSeg(0);
            double r = c.IsCCW ? c.Radius - dist : c.Radius + dist;
            if (r <= GeoTol.Eps) return [];
            var circ = MakeCircle(c.Center, r);
            if (!c.IsCCW) circ.Reverse();
            circ.IsOuter = IsOuter;
            return [circ];
        }
        var res = OffsetLoopy(dist, out _);
        if (res == null) return [];
        var loops = res.CleanupLoops().ToList();
        if (mClosed)
        {
            // keep the loops that run the same way as the source (the others are the inverted corners)
            var w = Winding;
            loops = loops.Where(l => l.Winding == w).ToList();
        }
        foreach (var l in loops) l.IsOuter = IsOuter;
        return loops;
    }

    /// <summary>The raw offset of <see cref="Offset"/>: one pline with its corners joined, the loops that closing
    /// corners make left in (selfIntersecting tells if there are any); null if nothing is left.</summary>
    public Pline OffsetLoopy(double dist, out bool selfIntersecting)
    {
        selfIntersecting = false;
        var src = Segs.ToList();
        var offs = new List<Segment>();
        var origIdx = new List<int>();
        for (int i = 0; i < src.Count; i++)
        {
            var s = src[i];
            if (s.IsCurved && (s.IsCCW ? s.Radius - dist : s.Radius + dist) <= GeoTol.Eps) continue;
            offs.Add(s.Offset(dist)); origIdx.Add(i);
        }
        int m = offs.Count;
        if (m == 0) return null;
        var outSegs = new List<Segment>();
        var starts = offs.Select(s => s.A).ToArray();
        var ends = offs.Select(s => s.B).ToArray();
        // join each pair of neighbours
        var joins = new List<Segment>[m];
        for (int k = 0; k < m; k++)
        {
            joins[k] = [];
            if (k == m - 1 && !mClosed) break;
            int k2 = (k + 1) % m;
            var s = offs[k]; var t = offs[k2];
            if (ends[k].EQ(starts[k2])) continue;
            var node = src[origIdx[k]].B;
            bool direct = origIdx[k2] == (origIdx[k] + 1) % src.Count;
            var xs = s.GetIntersections(t, true, true);
            Point2 best = Point2.Nil;
            foreach (var p in xs)
                if (best.IsNil || p.DistToSq(ends[k]) + p.DistToSq(starts[k2]) < best.DistToSq(ends[k]) + best.DistToSq(starts[k2]))
                    best = p;
            double turn = Flux.Geo.NormalizeAngle(src[origIdx[k2]].GetSlopeAt(0) - src[origIdx[k]].GetSlopeAt(1));
            bool opens = direct && (dist > 0 ? turn < 0 : turn > 0);
            if (opens || best.IsNil)
            {
                // the gap is rounded about the node, turning the same way as the corner
                if (direct) joins[k].Add(new Segment(ends[k], node, starts[k2], dist < 0));
                else joins[k].Add(new Segment(ends[k], starts[k2]));
            }
            else { ends[k] = best; starts[k2] = best; }
        }
        var res = new Pline();
        for (int k = 0; k < m; k++)
        {
            var s = offs[k];
            var piece = s.IsCurved ? new Segment(starts[k], s.Center, ends[k], s.IsCCW) : new Segment(starts[k], ends[k]);
            if (piece.Length > GeoTol.Eps) res.AddSeg(piece);
            foreach (var j in joins[k]) if (j.Length > GeoTol.Eps) res.AddSeg(j);
        }
        if (mClosed) res.Close();
        selfIntersecting = FindCrossing(res.Segs.ToList(), mClosed, out _, out _, out _);
        res.IsOuter = IsOuter;
        return res;
    }

    /// <summary>The run of segments between the segment picked at p0 and the one picked at p1 (the shorter way
    /// round a closed pline); null if they are the same or neighbours.</summary>
    public Pline GetNotch(Point2 p0, Point2 p1)
    {
        int i0 = GetClosestSeg(p0), i1 = GetClosestSeg(p1), n = Count;
        if (i0 < 0 || i1 < 0 || i0 == i1) return null;
        if (mClosed)
        {
            if (Slice((i1 + 1) % n, i0).Perimeter < Slice((i0 + 1) % n, i1).Perimeter) (i0, i1) = (i1, i0);
        }
        else if (i0 > i1) (i0, i1) = (i1, i0);
        double a = (i0 + 1) % n, b = i1;
        if (a == b) return null;
        return Slice(a, b);
    }

    /// <summary>If other is this shape moved and turned (or also mirrored, if allowMirror) within tol, the
    /// transform that takes this pline onto it; else null.</summary>
    public Matrix2 SimilarTo(Pline other, bool allowMirror, double tol)
    {
        if (other == null || other.Count != Count || other.mClosed != mClosed || Count == 0) return null;
        var mine = Segs.ToList();
        var cands = new List<Pline> { other };
        if (allowMirror) cands.Add(other.Xformed(Matrix2.HMirror));
        foreach (var cand in cands)
            foreach (bool rev in new[] { false, true })
            {
                var o = rev ? cand.Clone().Reverse() : cand;
                var theirs = o.Segs.ToList();
                for (int shift = 0; shift < (mClosed ? Count : 1); shift++)
                {
                    var s0 = mine[0]; var t0 = theirs[shift];
                    if (Math.Abs(s0.Length - t0.Length) > tol) continue;
                    var m = Matrix2.Translation(-s0.A.X, -s0.A.Y) * Matrix2.Rotation(t0.GetSlopeAt(0) - s0.GetSlopeAt(0)) * Matrix2.Translation(t0.A.X, t0.A.Y);
                    bool ok = true;
                    for (int k = 0; k < Count && ok; k++)
                    {
                        var a = mine[k].Xformed(m); var b = theirs[(k + shift) % Count];
                        ok = a.IsCurved == b.IsCurved && a.A.EQ(b.A, tol) && a.B.EQ(b.B, tol) && (!a.IsCurved || a.Center.EQ(b.Center, tol));
                    }
                    if (!ok) continue;
                    return cand == other ? m : m * Matrix2.HMirror;
                }
            }
        return null;
    }

    public override string ToString() => $"Pline({Count} segs, {(mClosed ? "closed" : "open")})";
}
