// Stand-in for the TRUMPF GEO writer (the GEO format of TRUMPF programming systems). Its exact layout cannot be known
// here, so this writes the drawing's geometry as plain text: one line per segment of each polyline, lengths in mm.
using System.Globalization;

namespace Flux
{
    public static class GEOWriter
    {
        /// <summary>Writes the drawing's polylines to file: "LIN x1 y1 x2 y2" or "ARC x1 y1 x2 y2 cx cy CCW|CW"</summary>
        public static void Save(Drawing2 dwg, string file)
        {
            using var w = new StreamWriter(file);
            w.WriteLine("GEO");
            foreach (var pl in dwg.E2Plines.Select(a => a.Pline))
            {   w.WriteLine($"CONTOUR {(pl.IsClosed ? "CLOSED" : "OPEN")}");
                foreach (var s in pl.Segs)
                    w.WriteLine(s.IsCurved ? $"ARC {N(s.A.X)} {N(s.A.Y)} {N(s.B.X)} {N(s.B.Y)} {N(s.Center.X)} {N(s.Center.Y)} {(s.IsCCW ? "CCW" : "CW")}"
                                           : $"LIN {N(s.A.X)} {N(s.A.Y)} {N(s.B.X)} {N(s.B.Y)}");
            }
            w.WriteLine("END");
        }

        static string N(double d) => d.ToString("R", CultureInfo.InvariantCulture);
    }
}
