namespace Flux
{
    /// <summary>Making a profile from a drawn polyline.</summary>
    public static class ProfileExtensions
    {
        /// <summary>The profile whose mid-plane is this open chain of lines (an arc between two lines is a bend of that
        /// mid-plane radius; a sharp corner a bend of the standard radius with its mold point there); null if the chain
        /// is closed, starts or ends with an arc, or has two arcs in a row.</summary>
        public static Profile ToProfile(this Pline pl, double thickness = 1, string matlName = null)
        {
            var segs = pl.Segs;
            if (pl.IsClosed || segs.Count == 0 || segs[0].IsCurved || segs[^1].IsCurved) return null;
            var prof = new Profile(matlName, thickness) { Origin = segs[0].A, StartDir = segs[0].Slope };
            var lines = new List<(Segment Line, double Radius)>();
            for (int i = 0; i < segs.Count; i++)
            {
                if (!segs[i].IsCurved) { lines.Add((segs[i], double.NaN)); continue; }
                if (segs[i + 1].IsCurved) return null;
                lines[^1] = (lines[^1].Line, segs[i].Radius - thickness / 2);
            }
            double startExtra = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                var (line, r) = lines[i];
                double angle = i < lines.Count - 1 ? Geo.NormalizeAngle(lines[i + 1].Line.Slope - line.Slope).R2D() : 0;
                double endExtra = double.IsNaN(r) ? 0 : (r + thickness / 2) * Profile.SharpFactor(angle);
                prof.Segments.Add(new PrSeg(prof, line.Length + startExtra + endExtra, angle, r));
                startExtra = endExtra;
            }
            return prof;
        }
    }
}
