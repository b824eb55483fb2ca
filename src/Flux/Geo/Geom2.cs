namespace Flux
{
    /// <summary>Small 2D computations the drawing model needs on raw coordinates.</summary>
    internal static class Geom2
    {
        /// <summary>Distance from p to the segment a-b.</summary>
        public static double DistToLineSeg(Point2 p, Point2 a, Point2 b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
            double t = l2 == 0 ? 0 : Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2, 0, 1);
            return Math.Sqrt(Sq(p.X - a.X - t * dx) + Sq(p.Y - a.Y - t * dy));
        }

        /// <summary>The distance along a ray (from, angle) to where it first meets the segment (line or arc); MaxValue if never.</summary>
        public static double RayHit(Point2 from, double angle, Segment s)
        {
            double ux = Math.Cos(angle), uy = Math.Sin(angle), best = double.MaxValue;
            if (!s.IsCurved)
            {
                double ex = s.B.X - s.A.X, ey = s.B.Y - s.A.Y, den = ux * ey - uy * ex;
                if (Math.Abs(den) < 1e-12) return best;
                double wx = s.A.X - from.X, wy = s.A.Y - from.Y;
                double t = (wx * ey - wy * ex) / den, u = (wx * uy - wy * ux) / den;
                return t > 1e-9 && u >= -1e-9 && u <= 1 + 1e-9 ? t : best;
            }
            var c = s.Center;
            double r = s.Radius, fx = from.X - c.X, fy = from.Y - c.Y;
            double bq = fx * ux + fy * uy, cq = fx * fx + fy * fy - r * r, disc = bq * bq - cq;
            if (disc < 0) return best;
            foreach (double t in new[] { -bq - Math.Sqrt(disc), -bq + Math.Sqrt(disc) })
                if (t > 1e-9 && t < best && OnArc(s, from.X + t * ux, from.Y + t * uy)) best = t;
            return best;
        }

        /// <summary>True if a point on an arc's circle lies within the arc's sweep.</summary>
        public static bool OnArc(Segment s, double x, double y)
        {
            var c = s.Center;
            double a0 = Math.Atan2(s.A.Y - c.Y, s.A.X - c.X), a1 = Math.Atan2(s.B.Y - c.Y, s.B.X - c.X), ap = Math.Atan2(y - c.Y, x - c.X);
            double sweep = Norm(s.IsCCW ? a1 - a0 : a0 - a1), at = Norm(s.IsCCW ? ap - a0 : a0 - ap);
            if (sweep < 1e-12) sweep = 2 * Math.PI;
            return at <= sweep + 1e-9;
        }

        static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }
        static double Sq(double v) => v * v;
    }
}
