/*
 * Saves a part as line-based text and reads it back. Write emits the header, the info "Key=value"
 * lines, the attachments, the drawing through WriteDwg and then the cutting through WriteCut. Read
 * routes each line by its shape: lines with '=' before any '|' set info, and '|' lines are
 * dispatched on their first field. Cutting lines are held until the drawing is complete and handed
 * to ReadCut. Numbers use the invariant round-trip format and texts are URI-escaped, so no value
 * can add a field separator. Layers and blocks are written before the entities that refer to them
 * by index or name.
 */
using System.Globalization;

namespace Flux
{
    /// <summary>The program's own part file: a line-based text. A header line, "Key=value" info lines, then one line a
    /// layer, block or entity, its fields separated by '|' (texts escaped).</summary>
    internal static partial class PartFile
    {
        /// <summary>
        /// Read takes a text as a part file only if its first line, trimmed, equals this exactly.
        /// </summary>
        const string Header = "FLUXPART 1";

        public static void Write(Part part, TextWriter w)
        {
            var info = part.Info;
            w.WriteLine(Header);
            w.WriteLine($"Name={Esc(info.Name)}");
            w.WriteLine($"MatlName={Esc(info.MatlName)}");
            // Written with N so that D reads it back the same under any culture.
            w.WriteLine($"Thickness={N(part.Thickness)}");
            w.WriteLine($"Unit={info.Unit}");
            w.WriteLine($"SrcFilename={Esc(info.SrcFilename)}");
            w.WriteLine($"IsSrc3D={info.IsSrc3D}");
            w.WriteLine($"QtyInAssy={info.QtyInAssy}");
            w.WriteLine($"Flags={(int) part.Flags}");
            var settings = new StringWriter();
            part.Settings.Save(settings, true);
            // The settings text is escaped, so its line breaks stay inside this one line.
            w.WriteLine($"Settings={Esc(settings.ToString())}");
            foreach (var a in info.Attachments)
                w.WriteLine($"ATTACH|{Esc(a.File)}|{a.ExportNC}|{a.Link}|{(a.Link || a.Data == null ? "" : Convert.ToBase64String(a.Data))}");
            var dwg = part.Dwg;
            // A part without a drawing is written as info lines only; Read still gives it an empty
            // drawing with a layer "0".
            if (dwg == null) return;
            WriteDwg(w, dwg);
            WriteCut(w, part);
        }

        /// <summary>Writes the drawing's lines: layers, dimension settings, blocks and entities.</summary>
        public static void WriteDwg(TextWriter w, Drawing2 dwg)
        {
            foreach (var l in dwg.Layers)
                w.WriteLine($"LAYER|{Esc(l.Name)}|{C(l.Color)}|{(int) l.LineType}|{(int) l.Use}|{l.Visible}");
            // The current layer is stored as its index, which is -1 if it is not in the list; Read
            // clamps that index back into range.
            w.WriteLine($"CURLAYER|{dwg.Layers.IndexOf(dwg.CurrentLayer)}");
            var ds = dwg.DimSettings;
            w.WriteLine($"DIMSET|{N(ds.DimExtend)}|{N(ds.DimOffset)}|{N(ds.DimTxtSize)}|{ds.DimLinDecimals}|{ds.DimAngDecimals}|{N(ds.ArrowSize)}");
            foreach (var b in dwg.Blocks)
            {
                w.WriteLine($"BLOCK|{Esc(b.Name)}|{N(b.BasePt.X)}|{N(b.BasePt.Y)}");
                // Block entities are written between BLOCK and ENDBLOCK, so Read adds them to that
                // block rather than to the drawing.
                foreach (var e in b.Entities) WriteEntity(w, dwg, e);
                w.WriteLine("ENDBLOCK");
            }
            // Top-level entities come after every block, so an INSERT line can find its block by
            // name.
            foreach (var e in dwg.Entities) WriteEntity(w, dwg, e);
        }

        /// <summary>Reads a part; null if the text is not a part file.</summary>
        public static Part Read(TextReader r)
        {
            // A missing first line (empty text) also gives null.
            if (r.ReadLine()?.Trim() != Header) return null;
            var part = new Part();
            var dwg = new Drawing2();
            // Only the file's layers remain, so entity layer indices point at the same layers they
            // did when written.
            dwg.Layers.Clear();
            var info = part.Info;
            Block2 block = null;
            int curLayer = 0;
            var cut = new List<string[]>();
            for (string line; (line = r.ReadLine()) != null;)
            {
                int eq = line.IndexOf('='), bar = line.IndexOf('|');
                // A line is info only if '=' comes before any '|': "Name=x" is info, while
                // "LAYER|..." has its bar first. Escaped texts hold neither character.
                if (eq > 0 && (bar < 0 || eq < bar))
                {
                    string k = line[..eq], v = line[(eq + 1)..];
                    switch (k)
                    {
                    case "Name": info.Name = Unesc(v); break;
                    case "MatlName": info.MatlName = Unesc(v); break;
                    // Set through the property, which marks the part dirty; LoadFX clears that
                    // afterwards. The drawing is not attached yet, so no bend annotations are
                    // touched.
                    case "Thickness": part.Thickness = D(v); break;
                    // An unknown unit name throws ArgumentException, which LoadFX turns into a
                    // null part.
                    case "Unit": info.Unit = Enum.Parse<EUnit>(v); break;
                    case "SrcFilename": info.SrcFilename = Unesc(v); break;
                    case "IsSrc3D": info.IsSrc3D = bool.Parse(v); break;
                    case "QtyInAssy": info.QtyInAssy = int.Parse(v); break;
                    case "Flags": part.Flags = (EPartFlags) int.Parse(v); break;
                    // Unesc gives null for an empty value, and ?? "" still hands Sheaf.Load a
                    // stream.
                    case "Settings": Sheaf.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Unesc(v) ?? "")), part.SHDict); break;
                    }
                    // Unknown keys are skipped.
                    continue;
                }
                var f = line.Split('|');
                switch (f[0])
                {
                case "ATTACH":
                    // The array is rebuilt with each ATTACH line, keeping the file order.
                    info.Attachments = [.. info.Attachments, new Attachment
                        { File = Unesc(f[1]), ExportNC = bool.Parse(f[2]), Link = bool.Parse(f[3]), Data = f[4] == "" ? null : Convert.FromBase64String(f[4]) }];
                    break;
                case "LAYER":
                    dwg.Layers.Add(new Layer2(Unesc(f[1]), new Color32(f[2]), (ELType) int.Parse(f[3]), (Layer2.EUse) int.Parse(f[4])) { Visible = bool.Parse(f[5]) });
                    break;
                case "CURLAYER": curLayer = int.Parse(f[1]); break;
                case "DIMSET":
                    dwg.DimSettings = new DimSettings { DimExtend = D(f[1]), DimOffset = D(f[2]), DimTxtSize = D(f[3]),
                        DimLinDecimals = int.Parse(f[4]), DimAngDecimals = int.Parse(f[5]), ArrowSize = D(f[6]) };
                    break;
                case "BLOCK": dwg.Blocks.Add(block = new Block2(Unesc(f[1])) { BasePt = new Point2(D(f[2]), D(f[3])) }); break;
                case "ENDBLOCK": block = null; break;
                // Cut lines are only collected here, because ReadCut runs once the drawing is in
                // place.
                case "CUTCFG": case "CUT": case "CUTSEQ": cut.Add(f); break;
                default:
                    var e = ReadEntity(f, dwg);
                    // Lines with unknown tags are dropped.
                    if (e == null) break;
                    if (block != null) block.Entities.Add(e);
                    else dwg.Entities.Add(e);
                    break;
                }
            }
            if (dwg.Layers.Count == 0) dwg.Layers.Add(new Layer2("0", Color32.Black));
            // Clamping maps a stored -1 (or any stale index) to a valid layer, e.g. -1 becomes 0.
            dwg.CurrentLayer = dwg.Layers[Math.Clamp(curLayer, 0, dwg.Layers.Count - 1)];
            // The entities were added before this setter subscribes to drawing changes, so reading
            // them does not mark the part dirty.
            part.Dwg = dwg;
            ReadCut(part, cut);
            return part;
        }

        static void WriteEntity(TextWriter w, Drawing2 dwg, Entity2 e)
        {
            // Every entity line starts with these two fields, which are f[1] and f[2] in
            // ReadEntity.
            string head = $"{dwg.Layers.IndexOf(e.Layer)}|{C(e.Color)}";
            // An entity of a type not matched here writes no line.
            switch (e)
            {
            case E2Pline p:
                // The closed flag is f[3] and the nodes are f[4], as ParseNodes expects.
                w.WriteLine($"PLINE|{head}|{p.Pline.IsClosed}|{Nodes(p.Pline)}");
                break;
            case E2Spline sp:
                w.WriteLine($"SPLINE|{head}|{sp.Spline.IsClosed}|{string.Join(";", sp.Spline.Ctrl.Select(a => $"{N(a.X)},{N(a.Y)}"))}");
                break;
            case E2Point p:
                w.WriteLine($"POINT|{head}|{N(p.Pt.X)}|{N(p.Pt.Y)}");
                break;
            case E2Text t:
                w.WriteLine($"TEXT|{head}|{N(t.Pt.X)}|{N(t.Pt.Y)}|{N(t.Height)}|{N(t.Angle)}|{N(t.XScale)}|{N(t.Oblique)}|{(int) t.Alignment}|{Esc(t.Fontname)}|{t.IsTrueType}|{Esc(t.Text)}");
                break;
            case E2Insert i:
                w.WriteLine($"INSERT|{head}|{Esc(i.BlockName)}|{N(i.Pt.X)}|{N(i.Pt.Y)}|{N(i.Angle)}|{N(i.XScale)}|{N(i.YScale)}|{i.IgnoreInsertLayer}");
                break;
            case E2Bendline b:
                // The points come last (f[15] on reading), after thirteen value fields.
                w.WriteLine($"BEND|{head}|{N(b.Angle)}|{N(b.Radius)}|{N(b.Thickness)}|{N(b.KFactor)}|{(int) b.Kind}|{N(b.PrebendAngle)}|"
                            + $"{b.IsPreBent}|{b.IsPostBent}|{b.IsCoining}|{b.IsDoubleSheet}|{b.SeqNo}|{(int) b.Flags}|"
                            + string.Join(";", b.Pts.Select(a => $"{N(a.X)},{N(a.Y)}")));
                break;
            case E2Dimension d:
                // DimDefs yields two fields, kind and numbers, which puts the text at f[5] and the
                // style at f[7].
                w.WriteLine($"DIM|{head}|{DimDefs(d)}|{Esc(d.Text)}|{(int) d.TxtPos}|{string.Join(";", d.OwnStyle.Select(N))}");
                break;
            case E2Profile ep:
                var pr = ep.Profile;
                w.WriteLine($"PROFILE|{head}|{Esc(pr.MatlName)}|{N(pr.Thickness)}|{N(pr.Radius)}|{N(pr.KFactor)}|{N(pr.ExtrudeLength)}|"
                            + $"{N(pr.Origin.X)}|{N(pr.Origin.Y)}|{N(pr.StartDir)}|"
                            + string.Join(";", pr.Segments.Select(a => $"{N(a.Length)},{N(a.Angle)},{N(a.NonStdRadius ? a.Radius : double.NaN)},{a.DimStyle},{N(a.Deduction)}")));
                break;
            }
        }

        static Entity2 ReadEntity(string[] f, Drawing2 dwg)
        {
            Entity2 e;
            switch (f[0])
            {
            // Field indices follow WriteEntity's layout: f[1] layer, f[2] colour, then the type's
            // own fields.
            case "PLINE": e = new E2Pline(ParseNodes(f[4], bool.Parse(f[3]))); break;
            case "SPLINE": e = new E2Spline(new Spline2(f[4].Split(';').Select(a => a.Split(',')).Select(a => new Point2(D(a[0]), D(a[1]))), bool.Parse(f[3]))); break;
            case "POINT": e = new E2Point(new Point2(D(f[3]), D(f[4]))); break;
            case "TEXT":
                e = new E2Text(Unesc(f[12]), new Point2(D(f[3]), D(f[4])), D(f[5]), Unesc(f[10]), D(f[6]), bool.Parse(f[11]))
                    { XScale = D(f[7]), Oblique = D(f[8]), Alignment = (ETextAlign) int.Parse(f[9]) };
                break;
            case "INSERT":
                e = new E2Insert(dwg.Blocks.First(a => a.Name == Unesc(f[3])), new Point2(D(f[4]), D(f[5])))
                    { Angle = D(f[6]), XScale = D(f[7]), YScale = D(f[8]), IgnoreInsertLayer = bool.Parse(f[9]) };
                break;
            case "BEND":
                var pts = f[15].Split(';').Select(a => a.Split(',')).Select(a => new Point2(D(a[0]), D(a[1])));
                e = new E2Bendline(pts, D(f[3]), D(f[5]), D(f[4]))
                {
                    KFactor = D(f[6]), Kind = (E2Bendline.EKind) int.Parse(f[7]), PrebendAngle = D(f[8]), IsPreBent = bool.Parse(f[9]),
                    IsPostBent = bool.Parse(f[10]), IsCoining = bool.Parse(f[11]), IsDoubleSheet = bool.Parse(f[12]), SeqNo = short.Parse(f[13]),
                    Flags = (E2Flags) int.Parse(f[14]),
                };
                break;
            case "DIM":
                // f[3] is the dimension kind and f[4] its numbers, which MakeDim reads at fixed
                // offsets.
                var d = MakeDim(f[3], f[4].Split(';').Select(D).ToArray(), Unesc(f[5]));
                d.TxtPos = (Sheaf.EDimTextPos) int.Parse(f[6]);
                d.OwnStyle = f[7].Split(';').Select(D).ToArray();
                e = d;
                break;
            case "PROFILE":
                var pr = new Profile(Unesc(f[3]), D(f[4]))
                    { Radius = D(f[5]), KFactor = D(f[6]), ExtrudeLength = D(f[7]), Origin = new Point2(D(f[8]), D(f[9])), StartDir = D(f[10]) };
                // RemoveEmptyEntries makes a profile written without segments add none, instead of
                // indexing an empty node.
                foreach (var a in f[11].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(a => a.Split(',')))
                    pr.Segments.Add(new PrSeg(pr, D(a[0]), D(a[1]), D(a[2]), int.Parse(a[3]), 1, D(a[4])));
                e = new E2Profile(pr);
                break;
            default: return null;
            }
            // An index that is -1 or out of range leaves the entity without a layer.
            int li = int.Parse(f[1]);
            e.Layer = li >= 0 && li < dwg.Layers.Count ? dwg.Layers[li] : null;
            e.Color = new Color32(f[2]);
            return e;
        }

        /// <summary>A dimension's kind and defining numbers ("kind|n;n;...").</summary>
        static string DimDefs(E2Dimension d)
        {
            // The order of each list must match MakeDim's offsets. For E2DimRad: centre 0–1,
            // radius 2, text middle 3–4, kind 5, centre mark 6.
            double[] v = d switch
            {
                E2Dim2P a => [a.P1.X, a.P1.Y, a.P2.X, a.P2.Y, a.PtTxtMid.X, a.PtTxtMid.Y, a.Angle],
                E2DimAngle a => [a.Center.X, a.Center.Y, a.P1.X, a.P1.Y, a.P2.X, a.P2.Y, a.P4.X, a.P4.Y, a.P5.X, a.P5.Y,
                                 a.PtTxtMid.X, a.PtTxtMid.Y, a.FromPoints ? 1 : 0, a.IsCompleted ? 1 : 0],
                E2DimRad a => [a.Center.X, a.Center.Y, a.Radius, a.PtTxtMid.X, a.PtTxtMid.Y, (int) a.Kind, a.CenterMark ? 1 : 0],
                E2DimOrd a => [a.PtDef.X, a.PtDef.Y, a.Origin.X, a.Origin.Y, a.LeaderEnd.X, a.LeaderEnd.Y, a.Angle, (int) a.Align],
                E2DimCallout a => [a.Pt.X, a.Pt.Y, a.PtLeader.X, a.PtLeader.Y],
                _ => throw new NotSupportedException(d.GetType().Name),
            };
            // The type name is the kind, matched in MakeDim through nameof.
            return d.GetType().Name + "|" + string.Join(";", v.Select(N));
        }

        static E2Dimension MakeDim(string kind, double[] v, string text)
        {
            // P(i) reads the point stored at v[i] and v[i + 1].
            Point2 P(int i) => new(v[i], v[i + 1]);
            return kind switch
            {
                nameof(E2Dim2P) => new E2Dim2P(P(0), P(2), P(4), v[6], text),
                nameof(E2DimAngle) => new E2DimAngle(P(0), P(2), P(4), P(6), P(8), P(10), text, v[12] != 0, v[13] != 0),
                nameof(E2DimRad) => new E2DimRad(P(0), v[2], P(3), (E2DimRad.EKind) (int) v[5], text, v[6] != 0),
                nameof(E2DimOrd) => new E2DimOrd(P(0), P(2), P(4), v[6], text, (ETextAlign) (int) v[7]),
                nameof(E2DimCallout) => new E2DimCallout(P(0), P(2), text),
                _ => throw new FormatException("Unknown dimension " + kind),
            };
        }

        /// <summary>A polyline's nodes: "x,y" for a node starting a line, "x,y,cx,cy,ccw" for one starting an arc.</summary>
        static string Nodes(Pline pl)
        {
            var segs = pl.Segs.ToList();
            // Each segment writes its start node. An arc's start node also carries its centre and
            // direction, giving five comma parts.
            var nodes = segs.Select(s => s.IsCurved ? $"{N(s.A.X)},{N(s.A.Y)},{N(s.Center.X)},{N(s.Center.Y)},{s.IsCCW}" : $"{N(s.A.X)},{N(s.A.Y)}");
            // An open polyline also needs its last end node: segments A→B and B→C write "A;B;C". A
            // closed triangle writes three nodes and relies on Close.
            if (!pl.IsClosed && segs.Count > 0) nodes = nodes.Append($"{N(segs[^1].B.X)},{N(segs[^1].B.Y)}");
            return string.Join(";", nodes);
        }

        static Pline ParseNodes(string s, bool closed)
        {
            var pl = new Pline();
            foreach (var n in s.Split(';').Select(a => a.Split(',')))
                if (n.Length == 5) pl.Add(new Point2(D(n[0]), D(n[1])), new Point2(D(n[2]), D(n[3])), bool.Parse(n[4]));
                else pl.Add(new Point2(D(n[0]), D(n[1])));
            if (closed) pl.Close();
            return pl;
        }

        static string C(Color32 c) => c.ToString();
        /// <summary>
        /// "R" gives a text that parses back to the same double.
        /// </summary>
        static string N(double v) => v.ToString("R", CultureInfo.InvariantCulture);
        static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// Null is written as "", and Unesc maps "" back to null, so null and empty texts both read
        /// back as null.
        /// </summary>
        static string Esc(string s) => Uri.EscapeDataString(s ?? "");
        static string Unesc(string s) => s == "" ? null : Uri.UnescapeDataString(s);
    }
}
