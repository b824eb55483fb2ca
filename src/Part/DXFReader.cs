/*
 * Reads an ASCII DXF into a Drawing2 in two passes: every pair of lines becomes a (group code,
 * value) pair, then the pairs are cut into records at each 0 group and handed to Record in file
 * order. Record keeps the parse state in fields: the current section, the open block, and a
 * POLYLINE gathered from its VERTEX records until SEQEND. Each entity goes through Add, which sets
 * its layer and colour and puts it in the open block or the drawing. INSERTs are tied to their
 * blocks by name only after every record is read.
 */
using System.Globalization;

namespace Flux
{
    /// <summary>Reads a DXF drawing (ASCII): the layer table, LINE, ARC, CIRCLE, LWPOLYLINE and POLYLINE (with bulges),
    /// TEXT, MTEXT, POINT, blocks and INSERTs. Keys: "WhiteToBlack" (colour 7 read as black).</summary>
    public class DXFReader
    {
        public DXFReader(string file, Dictionary<string, object> keys) => (mFile, mKeys) = (file, keys ?? []);
        public DXFReader(Stream stream, Dictionary<string, object> keys) => (mStream, mKeys) = (stream, keys ?? []);

        public Task<Drawing2> LoadAsync(CancellationToken ct) => Task.Run(() => Load(ct), ct);

        public Drawing2 Load() => Load(CancellationToken.None);

        Drawing2 Load(CancellationToken ct)
        {
            // leaveOpen keeps a caller's stream open once the reader is disposed; a reader built
            // on a file name owns and closes its file.
            using var r = mStream != null ? new StreamReader(mStream, leaveOpen: true) : new StreamReader(mFile);
            var pairs = new List<(int Code, string Value)>();
            // Stops at the first missing line, so a trailing unpaired line is dropped; a code line
            // that is not an integer makes int.Parse throw.
            for (string c, v; (c = r.ReadLine()) != null && (v = r.ReadLine()) != null;)
                pairs.Add((int.Parse(c.Trim(), CultureInfo.InvariantCulture), v.Trim()));
            mDwg = new Drawing2();
            int i = 0;
            while (i < pairs.Count)
            {
                ct.ThrowIfCancellationRequested();
                var (code, val) = pairs[i];
                // Groups before the first 0 group belong to no record and are skipped.
                if (code != 0) { i++; continue; }
                int end = i + 1;
                while (end < pairs.Count && pairs[end].Code != 0) end++;
                // The record's groups are those after its 0 group up to the next 0 group (or the
                // end), without the 0 group itself.
                Record(val, pairs.GetRange(i + 1, end - i - 1));
                i = end;
            }
            // Resolved after all records, since an INSERT can name a block read after it; an
            // unknown name gets a new empty Block2 rather than null.
            foreach (var (ins, name) in mInserts)
                ins.Block = mDwg.Blocks.FirstOrDefault(a => a.Name == name) ?? new Block2(name);
            foreach (var b in mDwg.Blocks)
                foreach (var ins in mInserts.Where(a => a.Ins.Block == b))
                    ins.Ins.IgnoreInsertLayer = !b.Entities.Any(e => e.Layer?.Name == "0");
            return mDwg;
        }

        /// <summary>Takes one record (a 0-group and the groups after it).</summary>
        void Record(string kind, List<(int Code, string Value)> g)
        {
            switch (kind)
            {
            // A layer's colour is taken as its absolute value, and a negative colour number marks
            // the layer hidden.
            case "LAYER" when mSection == "TABLES":
                string name = S(g, 2);
                if (name == null) return;
                int aci = (int) D(g, 62, 7);
                var layer = mDwg.GetLayer(name);
                layer.Color = Aci(Math.Abs(aci));
                layer.Visible = aci >= 0;
                var split = name.Split('_');                                                  // (LayersDlg saves "Name_colour" as "Name")
                // For "Cut_FF" with a hex tail, bare is "Cut"; for "Cut_x" the tail is not hex and
                // bare stays the whole name.
                var bare = split.Length > 1 && uint.TryParse(split[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _) ? split[0] : name;
                var use = FX.IO.LayerUses.FirstOrDefault(a => a.Color == layer.Color             // the use saved for that name (or
                    && (System.Text.RegularExpressions.Regex.IsMatch(name, a.RegExpForWildcard)   // its part before "_colour")
                     || System.Text.RegularExpressions.Regex.IsMatch(bare, a.RegExpForWildcard)));
                if (use != null) layer.Use = use.Use;
                return;
            case "SECTION": mSection = S(g, 2); return;
            case "ENDSEC": mSection = null; return;
            case "BLOCK":
                mDwg.Blocks.Add(mBlock = new Block2(S(g, 2)) { BasePt = P(g, 10) });
                return;
            case "ENDBLK": mBlock = null; return;
            case "SEQEND":
                // The collected vertices are added with the POLYLINE header's groups, so layer and
                // colour come from the header, not the vertices.
                if (mPoly != null) { Add(Poly(mPoly, mPolyClosed), mPolyHead); mPoly = null; }
                return;
            case "VERTEX":
                mPoly?.Add((P(g, 10), D(g, 42, 0)));
                return;
            }
            // Only entities inside ENTITIES or BLOCKS are read; TABLES and others add nothing
            // here.
            if (mSection != "ENTITIES" && mSection != "BLOCKS") return;
            switch (kind)
            {
            case "LINE": Add(new E2Pline(Pline.MakeLine(P(g, 10), P(g, 11))), g); break;
            case "CIRCLE": Add(new E2Pline(Pline.MakeCircle(P(g, 10), D(g, 40, 0))), g); break;
            case "ARC":
                var c = P(g, 10);
                double rad = D(g, 40, 0), a0 = D(g, 50, 0) * Math.PI / 180, a1 = D(g, 51, 0) * Math.PI / 180;
                // DXF arcs run counterclockwise from the start angle (50) to the end angle (51),
                // both in degrees.
                Add(new E2Pline(Pline.MakeArc(c.RadialMove(rad, a0), c, c.RadialMove(rad, a1), true)), g);
                break;
            case "POINT": Add(new E2Point(P(g, 10)), g); break;
            case "LWPOLYLINE":
                var nodes = new List<(Point2, double)>();
                foreach (var (code, v) in g)
                    if (code == 10) nodes.Add((new Point2(N(v), 0), 0));
                    else if (code == 20 && nodes.Count > 0) nodes[^1] = (new Point2(nodes[^1].Item1.X, N(v)), 0);
                    else if (code == 42 && nodes.Count > 0) nodes[^1] = (nodes[^1].Item1, N(v));
                // Bit 1 of the 70 flags marks a closed polyline.
                Add(Poly(nodes, ((int) D(g, 70, 0) & 1) != 0), g);
                break;
            case "POLYLINE":
                mPoly = [];
                mPolyClosed = ((int) D(g, 70, 0) & 1) != 0;
                mPolyHead = g;
                break;
            case "TEXT":
                int h = (int) D(g, 72, 0), v0 = (int) D(g, 73, 0);
                bool aligned = h != 0 || v0 != 0;
                // Horizontal codes above 2 count as 2; for example h 1, v 2 gives (3 - 2) * 3 + 1
                // + 1 = 5, and h 2, v 0 gives 7 + 2 = 9.
                var align = v0 == 0 ? (h == 0 ? ETextAlign.BaselineLeft : (ETextAlign) (7 + Math.Min(h, 2)))
                                    : (ETextAlign) ((3 - v0) * 3 + 1 + Math.Min(h, 2));
                // Aligned text is placed at its alignment point (11), baseline-left text at its
                // insertion point (10).
                Add(new E2Text(S(g, 1), aligned ? P(g, 11) : P(g, 10), D(g, 40, 1), S(g, 7) ?? "Std", D(g, 50, 0) * Math.PI / 180)
                    { XScale = D(g, 41, 1), Oblique = D(g, 51, 0) * Math.PI / 180, Alignment = align }, g);
                break;
            case "MTEXT":
                string text = string.Concat(g.Where(a => a.Code == 3).Select(a => a.Value)) + S(g, 1);
                text = System.Text.RegularExpressions.Regex.Replace(text, @"\\P", " ");
                // Removes inline format codes such as a backslash, a letter and arguments up to
                // ";", and the grouping braces, keeping the plain text.
                text = System.Text.RegularExpressions.Regex.Replace(text, @"\\[A-Za-z][^;\\{}]*;|[{}]", "");
                // A direction vector (11, 21) wins over a rotation angle; with neither the angle
                // is 0.
                double ang = g.Any(a => a.Code == 11) ? Math.Atan2(D(g, 21, 0), D(g, 11, 1)) : D(g, 50, 0) * Math.PI / 180;
                Add(new E2Text(text, P(g, 10), D(g, 40, 1), S(g, 7) ?? "Std", ang) { Alignment = (ETextAlign) Math.Clamp((int) D(g, 71, 1), 1, 9) }, g);
                break;
            case "INSERT":
                var ins = new E2Insert(null, P(g, 10)) { XScale = D(g, 41, 1), YScale = D(g, 42, 1), Angle = D(g, 50, 0) * Math.PI / 180 };
                mInserts.Add((ins, S(g, 2)));
                Add(ins, g);
                break;
            }
        }

        /// <summary>Puts an entity on its layer with its colour, into the open block or the drawing.</summary>
        void Add(Entity2 e, List<(int Code, string Value)> g)
        {
            // A pline with no nodes is dropped, so empty geometry never reaches a layer.
            if (e is E2Pline p && p.Pline.Count == 0) return;
            e.Layer = mDwg.GetLayer(S(g, 8) ?? "0");
            int aci = (int) D(g, 62, 256);
            // Colour 256 (by layer) and 0 (by block) leave the entity uncoloured; any other number
            // maps through Aci.
            e.Color = aci is 0 or 256 ? Color32.Nil : Aci(aci);
            if (mBlock != null) mBlock.Entities.Add(e);
            else mDwg.Entities.Add(e);
        }

        /// <summary>A polyline through nodes, each with the bulge of the segment it starts (tan of a quarter of the arc's angle, positive CCW).</summary>
        static E2Pline Poly(List<(Point2 Pt, double Bulge)> nodes, bool closed)
        {
            var pl = new Pline();
            for (int i = 0; i < nodes.Count; i++)
            {
                var (p0, b) = nodes[i];
                var p1 = nodes[(i + 1) % nodes.Count].Pt;
                // A near-zero bulge, or the last node of an open polyline, adds a plain node with
                // no arc after it.
                if (Math.Abs(b) < 1e-12 || (i == nodes.Count - 1 && !closed)) { pl.Add(p0); continue; }
                // f is the centre's offset from the chord's midpoint per unit of chord, along its
                // left normal; for p0 (0,0), p1 (2,0) and bulge 1, f is 0 and the centre is (1,0).
                double dx = p1.X - p0.X, dy = p1.Y - p0.Y, f = (1 - b * b) / (4 * b);
                var cen = new Point2((p0.X + p1.X) / 2 - dy * f, (p0.Y + p1.Y) / 2 + dx * f);
                pl.Add(p0, cen, b > 0);
            }
            if (closed) pl.Close();
            return new E2Pline(pl);
        }

        /// <summary>The colour of an AutoCAD colour index (the basic nine, else grey).</summary>
        Color32 Aci(int aci) => aci switch
        {
            1 => Color32.Red, 2 => Color32.Yellow, 3 => Color32.Green, 4 => Color32.Cyan, 5 => Color32.Blue, 6 => Color32.Magenta,
            7 => mKeys.ContainsKey("WhiteToBlack") ? Color32.Black : Color32.White, 8 => Color32.Gray(128), 9 => Color32.Gray(192),
            _ => Color32.Gray(160),
        };

        /// <summary>
        /// A missing code yields the default tuple, whose Value is null.
        /// </summary>
        static string S(List<(int Code, string Value)> g, int code) => g.FirstOrDefault(a => a.Code == code).Value;
        static double D(List<(int Code, string Value)> g, int code, double dflt) => S(g, code) is string s ? N(s) : dflt;
        /// <summary>
        /// X is read at code and Y at code + 10, each 0 when absent.
        /// </summary>
        static Point2 P(List<(int Code, string Value)> g, int code) => new(D(g, code, 0), D(g, code + 10, 0));
        static double N(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        readonly string mFile;
        readonly Stream mStream;
        readonly Dictionary<string, object> mKeys;
        /// <summary>
        /// INSERTs waiting for their block name to be resolved at the end of Load.
        /// </summary>
        readonly List<(E2Insert Ins, string Name)> mInserts = [];
        Drawing2 mDwg;
        string mSection;
        Block2 mBlock;
        /// <summary>
        /// Vertices of the open POLYLINE, with bulges; null when none is open, so VERTEX records
        /// outside one are ignored.
        /// </summary>
        List<(Point2, double)> mPoly;
        bool mPolyClosed;
        List<(int Code, string Value)> mPolyHead;
    }
}
