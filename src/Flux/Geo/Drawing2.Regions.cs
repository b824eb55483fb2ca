namespace Flux
{
    public partial class Drawing2
    {
        /// <summary>The centre of area of the part: of its outer contours less the holes in them (the middle of the
        /// extent if it has no closed contour)</summary>
        public Point2 Centroid
        {
            get
            {   var outers = OuterPlinesStd.ToList();
                double a = 0, x = 0, y = 0;
                foreach (var pl in E2PlinesStd.Select(e => e.Pline).Where(p => p.IsClosed))
                {   var poly = pl.HasCurves ? pl.DiscretizeP(0.01) : pl;
                    double pa = 0, px = 0, py = 0;
                    var pts = poly.Nodes.ToList();
                    for (int i = 0; i < pts.Count; i++)
                    {   Point2 p = pts[i], q = pts[(i + 1) % pts.Count];
                        double c = p.X * q.Y - q.X * p.Y;
                        pa += c / 2; px += (p.X + q.X) * c / 6; py += (p.Y + q.Y) * c / 6;
                    }
                    double sign = (pa < 0 ? -1 : 1) * (outers.Contains(pl) ? 1 : -1);    // holes take away
                    a += sign * pa; x += sign * px; y += sign * py;
                }
                return Math.Abs(a) > GeoTol.Eps ? new Point2(x / a, y / a) : Bound.Midpoint;
            }
        }

        /// <summary>Where a box (given relative to its reference point) can be put with its reference point so that it
        /// stays in the part's material: the closed contours moved into the material by the box's half diagonal (outer
        /// contours shrunk, holes grown), shifted from the box centre to the reference point. Safe for any box turn.</summary>
        public IEnumerable<Pline> GetPlacementRegions(Pline box)
        {
            var b = box.Bound;
            double r = Math.Sqrt(b.Width * b.Width + b.Height * b.Height) / 2;
            var shift = new Vector2(-b.Center.X, -b.Center.Y);
            var outers = OuterPlinesStd.ToList();
            foreach (var pl in E2PlinesStd.Select(a => a.Pline).Where(a => a.IsClosed).ToList())
            {   double inward = pl.Winding == EWinding.CCW ? r : -r;
                foreach (var o in pl.Offset(outers.Contains(pl) ? inward : -inward))
                    yield return o.Move(shift);
            }
        }
    }
}
