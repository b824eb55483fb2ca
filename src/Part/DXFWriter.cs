using System.Globalization;

namespace Flux
{
    /// <summary>Writes a drawing's polylines as an ASCII DXF that DXFReader reads back: the layer table, then each
    /// polyline as a LINE, an ARC, a CIRCLE or an LWPOLYLINE with bulges, on its layer. Lengths are written in the unit
    /// given (the drawing's are in mm).</summary>
    public class DXFWriter
    {
        public DXFWriter(TextWriter w, EUnit unit)
        {
            mW = w;
            mScale = unit == EUnit.Inch ? 1 / 25.4 : 1;
            mInsUnits = unit == EUnit.Inch ? 1 : 4;
        }

        /// <summary>Writes the drawing to file</summary>
        public static void Save(Drawing2 dwg, string file, EUnit unit)
        {
            using var w = new StreamWriter(file);
            new DXFWriter(w, unit).Write(dwg);
        }

        public void Write(Drawing2 dwg) => Write(dwg.E2Plines.Select(a => (a.Pline, a.Layer?.Name ?? "0")), dwg.Layers);

        /// <summary>Writes the plines, each on the layer named with it (layers not in the list are added to the table)</summary>
        public void Write(IEnumerable<(Pline Pline, string Layer)> plines, IEnumerable<Layer2> layers)
        {
            var items = plines.Where(a => a.Pline.Count > 0).ToList();
            var table = layers.Select(a => (a.Name, Aci(a.Color))).ToList();
            foreach (var name in items.Select(a => a.Layer).Distinct())
                if (!table.Any(a => a.Name == name)) table.Add((name, 7));
            G(0, "SECTION"); G(2, "HEADER");
            G(9, "$INSUNITS"); G(70, mInsUnits.ToString(CultureInfo.InvariantCulture));
            G(0, "ENDSEC");
            G(0, "SECTION"); G(2, "TABLES");
            G(0, "TABLE"); G(2, "LAYER"); G(70, table.Count.ToString(CultureInfo.InvariantCulture));
            foreach (var (name, aci) in table)
            {   G(0, "LAYER"); G(2, name); G(70, "0"); G(62, aci.ToString(CultureInfo.InvariantCulture)); G(6, "CONTINUOUS");
            }
            G(0, "ENDTAB");
            G(0, "ENDSEC");
            G(0, "SECTION"); G(2, "ENTITIES");
            foreach (var (pl, layer) in items)
                WritePline(pl, layer);
            G(0, "ENDSEC");
            G(0, "EOF");
        }

        void WritePline(Pline pl, string layer)
        {
            var segs = pl.Segs;
            if (pl.IsCircle && segs.Count == 1)
            {   G(0, "CIRCLE"); G(8, layer); P(10, segs[0].Center); G(40, N(segs[0].Radius * mScale));
            }
            else if (segs.Count == 1 && !pl.IsClosed && !segs[0].IsCurved)
            {   G(0, "LINE"); G(8, layer); P(10, segs[0].A); P(11, segs[0].B);
            }
            else if (segs.Count == 1 && !pl.IsClosed)
            {   // ARCs run counter-clockwise from the start angle to the end angle
                var s = segs[0].IsCCW ? segs[0] : segs[0].Reversed();
                G(0, "ARC"); G(8, layer); P(10, s.Center); G(40, N(s.Radius * mScale));
                G(50, N(s.Center.AngleTo(s.A) * 180 / Math.PI)); G(51, N(s.Center.AngleTo(s.B) * 180 / Math.PI));
            }
            else
            {   G(0, "LWPOLYLINE"); G(8, layer);
                G(90, (pl.IsClosed ? segs.Count : segs.Count + 1).ToString(CultureInfo.InvariantCulture));
                G(70, pl.IsClosed ? "1" : "0");
                foreach (var s in segs)
                {   P(10, s.A);
                    if (s.IsCurved) G(42, N(Math.Tan(s.AngularSpan / 4)));
                }
                if (!pl.IsClosed) P(10, segs[^1].B);
            }
        }

        /// <summary>The AutoCAD colour index nearest to the basic colours (7 for the rest)</summary>
        static int Aci(Color32 c) => (c.R > 128, c.G > 128, c.B > 128) switch
        {
            (true, false, false) => 1, (true, true, false) => 2, (false, true, false) => 3, (false, true, true) => 4,
            (false, false, true) => 5, (true, false, true) => 6, _ => 7,
        };

        void G(int code, string value) { mW.WriteLine(code.ToString(CultureInfo.InvariantCulture)); mW.WriteLine(value); }
        void P(int code, Point2 p) { G(code, N(p.X * mScale)); G(code + 10, N(p.Y * mScale)); }
        static string N(double d) => (Math.Abs(d) < 1e-12 ? 0 : d).ToString("R", CultureInfo.InvariantCulture);

        readonly TextWriter mW;
        readonly double mScale;
        readonly int mInsUnits;
    }
}
