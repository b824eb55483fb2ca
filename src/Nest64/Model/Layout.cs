using System.Collections.Immutable;
using System.Globalization;

namespace Flux
{
    /// <summary>A sheet with parts placed on it (a nested layout): sheet size, margin, grain and clamps, the placements,
    /// measure points, the cut sequence and NC output of the whole sheet, saved as .fxlyt.</summary>
    public partial class Layout : FlatArranger
    {
        /// <summary>
        /// The fields are set directly rather than through the properties, so building a layout
        /// does not run SheetChanged: nothing is marked modified and no Bound event fires.
        /// </summary>
        public Layout(CutConfig config) : base(config)
        {
            var s = config.Settings.Layout.Sheet;
            mSheetSize = s.SheetSize;
            mSheetMargin = s.SheetMargin;
            SheetGrain = s.SheetGrain;
        }

        /// <summary>The layout shown in the active editor</summary>
        public static Layout Current { get; set; }

        public string Name { get; set; }
        public string Author { get; set; }
        public string Filename { get; set; }
        /// <summary>How many sheets are cut with this layout</summary>
        public int Copies { get; set; } = 1;
        public bool Modified { get; set; }
        public bool CodeDirty { get; set; } = true;
        /// <summary>
        /// Only a file name ending in "diag" (any case) counts; a null Filename gives false.
        /// </summary>
        public bool Diagnostic => Filename?.EndsWith("diag", StringComparison.OrdinalIgnoreCase) == true;
        /// <summary>The part whose layout view this is (null for a layout of its own)</summary>
        public Part Owner { get; set; }
        /// <summary>The job pattern this layout is the sheet of (null outside jobs)</summary>
        public NestPattern Pattern { get; set; }
        public object AgentState { get; set; }
        /// <summary>Is the sheet sheared to the part's outline (so there is nothing to nest)?</summary>
        public bool ShearedPart => Config.Settings.ShearedSheet;
        public LayoutCAMSettings Settings => Config.Settings.Layout;
        public LaserSeqSettings SettingsLaserSeq => Config.SettingsLaserSeq;
        /// <summary>Are the parts cut one after the other (rather than the contours of all parts by kind)?</summary>
        public bool IsPartWiseSequencing => true;

        #region Sheet
        public Size2 SheetSize
        {
            get => mSheetSize;
            set { mSheetSize = value; SheetChanged(); }
        }
        Size2 mSheetSize;

        public Margin2 SheetMargin
        {
            get => mSheetMargin;
            set { mSheetMargin = value; SheetChanged(); }
        }
        Margin2 mSheetMargin;

        public EGrain SheetGrain { get; set; }
        /// <summary>Positions of the clamps along the sheet's bottom edge</summary>
        public float[] Clamps { get; set; } = [];

        /// <summary>The sheet's contours when it is not a plain rectangle (a remnant), else empty</summary>
        public List<Pline> SheetContours { get; } = [];
        public bool IsRectangleSheet => SheetContours.Count == 0;
        /// <summary>
        /// A non-rectangular sheet is outlined by its first contour only; a rectangular one runs
        /// from the origin to SheetSize.
        /// </summary>
        public Pline SheetOutline => IsRectangleSheet ? Pline.MakeRectangle(0, 0, SheetSize.X, SheetSize.Y) : SheetContours[0];

        /// <summary>Where parts may go: the sheet less its margin (and less the holes of a remnant sheet)</summary>
        public IEnumerable<Pline> SheetNestRegion
        {
            get
            {   var inner = Pline.MakeRectangle(SheetMargin.Left, SheetMargin.Bottom, SheetSize.X - SheetMargin.Right, SheetSize.Y - SheetMargin.Top);
                // On a remnant the intersection can yield more than one region, or none.
                return IsRectangleSheet ? [inner] : PlineBoolean.DoOperation(PlineBoolean.EOp.Intersection, [inner, SheetContours[0]]);
            }
        }

        /// <summary>
        /// Any sheet change invalidates the NC code, marks the layout unsaved and fires Bound.
        /// </summary>
        void SheetChanged()
        {
            CodeDirty = true;
            Modified = true;
            PFire(EProp.Bound);
        }
        #endregion

        #region Content
        /// <summary>Extent of the placed parts with their tooling</summary>
        public Bound2 ContentBound => Bound;
        /// <summary>Extent of the placed parts' drawings</summary>
        public Bound2 ContentBoundExact => new(Children.Select(a => a.GetBoundSansTooling()));

        /// <summary>Moves all placements by v</summary>
        public void MoveContent(Vector2 v)
        {
            foreach (var c in Children)
                c.Pt += v;
            // Moved placements invalidate the cut sequence.
            SequenceDirty();
            PFire(EProp.Move);
        }

        /// <summary>Moves all placements together into the corner of the nest region</summary>
        public void AlignContentsToCorner(ECorner corner)
        {
            // With no placements there is no content bound to align.
            if (Children.Count == 0)
                return;
            var region = new Bound2(SheetNestRegion);
            var cb = new Bound2(Children.Select(a => a.GetNestBound()));
            // This moves the content's corner onto the region's corner: region corner (10,10) and
            // content corner (50,30) give a move of (-40,-20).
            MoveContent(region.GetCorner(corner) - cb.GetCorner(corner));
        }

        /// <summary>Places the parts' technologies one by one where they fit first (see Nester); false if one did not fit</summary>
        public bool ComputePosAndAddParts(IEnumerable<IStepCollection> parts)
        {
            var nester = new Nester(this);
            bool all = true;
            foreach (var t in parts)
            {   var p = nester.Place(t, Nester.AnyAngle, EGrain.None);
                // A part that does not fit is skipped and the remaining parts are still tried.
                if (p == null) all = false;
                else Children.Add(p);
            }
            // Collisions are recomputed once, after all parts are added.
            RecomputeCollisions();
            return all;
        }
        #endregion

        #region Checks and output
        /// <summary>What is wrong: placements colliding, reaching out of the nest region, across the grain</summary>
        public ECutStatus GetWarnings()
        {
            // This runs first so that IsColliding is current before it is read below.
            RecomputeCollisions();
            var s = ECutStatus.None;
            // The 1e-6 slack keeps a placement lying exactly on the margin from being reported
            // outside through rounding.
            var region = new Bound2(SheetNestRegion).InflatedL(1e-6);
            if (Children.Any(a => a.IsColliding)) s |= ECutStatus.Collisions;
            if (Children.Any(a => !region.Contains(a.GetNestBound()))) s |= ECutStatus.OutsideSheet;
            if (Children.Any(a => a.GrainMismatch)) s |= ECutStatus.GrainMismatch;
            // Any single placement whose technology has no steps at all is reported.
            if (Children.SelectMany(a => a.Singles).Any(a => !a.Tech.AllSteps.Any())) s |= ECutStatus.NoTooling;
            return s;
        }

        public List<ProgOutput> Outputs { get; } = [];

        /// <summary>Writes the NC program of the sheet's sequence beside the layout's file (or in the temp folder); none
        /// when the machine may not have NC (licence)</summary>
        public void GenAllOutputs()
        {
            Outputs.Clear();
            // A missing machine counts as not allowed.
            if (Config.Machine?.IsNCAllowed != true)
            {   FX.Out(EOut.Code | EOut.Err, 1074);
                return;
            }
            // Without a file name the program goes to the temp folder: Name "A1" gives A1 with the
            // machine's NC extension, or ".nc".
            var name = Filename is { Length: > 0 } f ? f : Path.Combine(Path.GetTempPath(), (Name ?? "layout") + ".fxlyt");
            var po = new ProgOutput(ProgOutput.EKind.Code, Path.ChangeExtension(name, Config.Machine?.NCExtension ?? ".nc"));
            // Only IOException is caught. On failure CodeDirty stays set, and the output is still
            // listed with its message.
            try
            {   po.Text = CutNC.Write(Sequence, Name ?? "");
                File.WriteAllText(po.OutputFile, po.Text);
                po.Status = ProgOutput.EStatus.Success;
                CodeDirty = false;
            }
            catch (IOException e)
            {   po.Status = ProgOutput.EStatus.Failure;
                po.Message = e.Message;
            }
            Outputs.Add(po);
            // The report is tied to Owner or, failing that, to the owner of the first part
            // placement's drawing.
            if (ProgOutput.ReportOf(Config.Machine, po.OutputFile, Owner ?? PartPlacements.FirstOrDefault()?.OriginalTech.Dwg?.Owner) is { } rep) Outputs.Add(rep);
        }
        #endregion

        #region Measure points
        /// <summary>Points the machine measures the sheet at</summary>
        public ImmutableArray<SheetMeasurePt> MeasurePts { get; set; } = [];
        /// <summary>The corners of the sheet</summary>
        public IEnumerable<SheetMeasurePt> PossibleMeasurePts => Enum.GetValues<ECorner>().Select(c => new SheetMeasurePt(new Bound2(SheetSize).GetCorner(c)));
        /// <summary>
        /// A point already present is not added again.
        /// </summary>
        public void AddMeasurePt(SheetMeasurePt pt) { if (!MeasurePts.Contains(pt)) MeasurePts = MeasurePts.Add(pt); }
        public void ClearMeasurePts() => MeasurePts = [];
        #endregion

        #region Save and load
        /// <summary>The picture of the sheet and its parts kept in the file for the open dialogs</summary>
        internal Figure Thumbnail => Figure.Draw(GetExportPlines().Select(a => a.Pline), new NPoint2(256, 256), Color32.White, Color32.Black);

        /// <summary>Writes the layout's file (.fxlyt, with its thumbnail): its text (Write) and picture</summary>
        public bool SaveFX(ESaveFX flags) => Filename is { Length: > 0 } f && SaveFX(f);

        /// <summary>
        /// Filename and Modified change only after the write succeeds. IO and access errors return
        /// false and leave both as they were.
        /// </summary>
        public bool SaveFX(string file)
        {
            try
            {   ZipExtensions.WriteDocument(file, "Layout", Write, Thumbnail);
                Filename = file;
                Modified = false;
                CheckinToRepo(file);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>The layout as text: sheet, then one line per placement (part file, point, angle, mirrored)</summary>
        internal void Write(TextWriter w)
        {
            // Read checks only the "FXLYT" prefix. Name must come before Config, because Read
            // creates the layout at the Config line and gives it the name read earlier.
            w.WriteLine("FXLYT 1");
            w.WriteLine($"Name {Name}");
            // The fields are machine id, material and thickness, split by '|'. An empty id is read
            // back as no machine.
            w.WriteLine($"Config {Config.Machine?.Id}|{Config.MaterialName}|{F(Config.Thickness)}");
            WriteSettings(w, Config);
            // The field order must match Read's Sheet case: size X Y, margins left bottom right
            // top, grain, copies.
            w.WriteLine($"Sheet {F(SheetSize.X)} {F(SheetSize.Y)} {F(SheetMargin.Left)} {F(SheetMargin.Bottom)} {F(SheetMargin.Right)} {F(SheetMargin.Top)} {SheetGrain} {Copies}");
            foreach (var c in SheetContours)
                w.WriteLine($"Contour {string.Join(" ", c.Nodes.Select(p => $"{F(p.X)},{F(p.Y)}"))}");
            foreach (var p in MeasurePts)
                w.WriteLine($"Measure {F(p.Pt.X)} {F(p.Pt.Y)}");
            // Nested arrangers are written as Group ... EndGroup blocks; Read follows the nesting
            // with a stack.
            void Put(FlatArranger fa)
            {   foreach (var c in fa.Children)
                    if (c.IsPartPlacement)
                    {   w.WriteLine($"{(c.Tech is CLGroup ? "Twin" : "Place")} {F(c.Pt.X)} {F(c.Pt.Y)} {F(c.Angle)} {(c.Mirrored ? 1 : 0)} {c.Grain} {c.PartID} {c.OriginalTech.Dwg.Owner?.Info.FileName}");
                        if (c.Tech is CLGroup cl)                                  // the pair's joints, cut by cut
                            w.WriteLine($"Joints {string.Join(";", cl.Steps.OfType<CLLaserCut>().Select(a => string.Join(" ", a.Wirejoints.Select(F).Prepend($"{a.EndJoint}"))))}");
                    }
                    else
                    {   w.WriteLine($"Group {F(c.Pt.X)} {F(c.Pt.Y)} {F(c.Angle)} {(c.Mirrored ? 1 : 0)}");
                        Put((FlatArranger)c.Tech);
                        w.WriteLine("EndGroup");
                    }
            }
            Put(this);
        }

        /// <summary>Writes the configuration's own settings (gap, nesting options...) and its laser page</summary>
        internal static void WriteSettings(TextWriter w, CutConfig config)
        {
            var s = new StringWriter();
            config.Settings.Save(s, true);
            // Each non-empty, trimmed line of the saved settings becomes its own "Setting" line.
            foreach (var line in s.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                w.WriteLine($"Setting {line}");
            if (config.LaserPage != null)
                w.WriteLine($"Page {config.LaserPage.Id}");
        }

        /// <summary>Reads a line written by WriteSettings into the configuration</summary>
        internal static void ReadSetting(CutConfig config, string key, string rest)
        {
            // Every Setting line is loaded on its own into SHDict, which is created on first use.
            if (key == "Setting")
                Sheaf.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(rest)), config.SHDict ??= []);
            else if (key == "Page" && config.Machine != null)
                config.LaserPage = LaserDBBook.Get(config.Machine.Id).Pages.FirstOrDefault(a => a.Id == int.Parse(rest, CultureInfo.InvariantCulture)) ?? config.LaserPage;
        }

        /// <summary>Reads a layout saved by SaveFX; its parts are loaded from their files (tooled when they have no
        /// cutting technology). Null if the file is not a layout.</summary>
        public static Layout Load(string file)
        {
            // Part paths compare without case. The same dictionary serves the whole read, so each
            // part file is loaded once.
            var lay = ZipExtensions.ReadDocument(file, "Layout", r => Read(r, new Dictionary<string, Part>(StringComparer.OrdinalIgnoreCase)));
            if (lay != null) lay.Filename = file;
            return lay;
        }

        internal static Layout Read(TextReader r, Dictionary<string, Part> parts)
        {
            // Anything not starting with "FXLYT" is not a layout; the version number is not
            // checked.
            if (r.ReadLine()?.StartsWith("FXLYT") != true)
                return null;
            Layout lay = null;
            string name = null;
            var into = new Stack<FlatArranger>();
            bool placed = false;
            // Reading stops at the end of input or at an "EndLayout" line.
            for (string line; (line = r.ReadLine()) != null && line != "EndLayout";)
            {   int sp = line.IndexOf(' ');
                // The key is the text before the first space and rest the text after it; rest is
                // "" when there is no space.
                string key = sp < 0 ? line : line[..sp], rest = sp < 0 ? "" : line[(sp + 1)..];
                var v = rest.Split(' ');
                switch (key)
                {   case "Name": name = rest; break;
                    case "Config":
                        var c = rest.Split('|');
                        // The Config line creates the layout. Setting, Sheet, Contour, Measure and
                        // placement lines need it to have come first.
                        lay = new Layout(new CutConfig(c[0].Length > 0 ? Machine.Get(c[0], silent: true) as CutMachine : null, c[1], D(c[2]))) { Name = name };
                        into.Push(lay);
                        break;
                    case "Setting" or "Page": ReadSetting(lay.Config, key, rest); break;
                    case "Sheet":
                        // Fields are set directly so loading does not run SheetChanged.
                        lay.mSheetSize = new Size2(D(v[0]), D(v[1]));
                        lay.mSheetMargin = new Margin2(D(v[2]), D(v[3]), D(v[4]), D(v[5]));
                        lay.SheetGrain = Enum.Parse<EGrain>(v[6]);
                        lay.Copies = int.Parse(v[7], CultureInfo.InvariantCulture);
                        break;
                    case "Contour":
                        lay.SheetContours.Add(new Pline(v.Select(a => a.Split(',')).Select(a => new Point2(D(a[0]), D(a[1])))).Close());
                        break;
                    case "Measure": lay.AddMeasurePt(new SheetMeasurePt(new Point2(D(v[0]), D(v[1])))); break;
                    case "Place" or "Twin":
                        var path = string.Join(' ', v.Skip(6));
                        // A job's part is looked up by "#" plus its id, then by path; otherwise it
                        // is loaded and stored under its path. A null result is stored as well, so
                        // a file that fails to load is tried only once.
                        if (!parts.TryGetValue("#" + v[5], out var part) && !parts.TryGetValue(path, out part))     // a job's part by its id
                            parts[path] = part = NestPart.LoadPart(path, lay.Config);
                        // A part loaded without cutting technology is tooled here.
                        if (part?.CutTech == null && part?.Dwg != null)
                        {   part.CutTech = new FlatTech(part.Dwg, lay.Config);
                            part.CutTech.DoTooling(true);
                        }
                        var tech = key == "Twin" && part != null ? CLGroup.Pair(part, lay.Config) : part?.CutTech;   // a common-line pair
                        // This records whether this line added a placement, so a following Joints
                        // line never lands on an earlier one.
                        placed = tech != null;
                        if (tech != null)
                            into.Peek().Children.Add(new Placement(tech, new Point2(D(v[0]), D(v[1])), D(v[2]), v[3] == "1") { Grain = Enum.Parse<EGrain>(v[4]) });
                        break;
                    case "Group":
                        var g = new FlatArranger(lay.Config);
                        into.Peek().Children.Add(new Placement(g, new Point2(D(v[0]), D(v[1])), D(v[2]), v[3] == "1"));
                        into.Push(g);
                        break;
                    case "EndGroup": into.Pop(); break;
                    // Zip stops at the shorter list, so extra or missing cut groups are ignored.
                    case "Joints" when placed && into.Peek().Children.LastOrDefault()?.Tech is CLGroup cl:
                        foreach (var (cut, j) in cl.Steps.OfType<CLLaserCut>().Zip(rest.Split(';').Select(a => a.Split(' '))))
                        {   (cut.EndJoint, cut.UserModified) = (bool.Parse(j[0]), true);
                            cut.Wirejoints.Clear();
                            cut.Wirejoints.AddRange(j.Skip(1).Select(D));
                            cut.Dirty();
                        }
                        cl.SequenceDirty();
                        break;
                }
            }
            // Only the top-level placements get this layout as Owner.
            lay?.ProcessAdapters();
            // Loading itself does not count as a change.
            if (lay != null) lay.Modified = false;
            return lay;
        }

        /// <summary>Ties the placements to this layout after loading</summary>
        public void ProcessAdapters()
        {
            foreach (var c in Children)
                c.Owner = this;
            SequenceDirty();
        }

        /// <summary>
        /// The "R" format with the invariant culture round-trips every double exactly with a '.'
        /// decimal point; D reads it back the same way.
        /// </summary>
        static string F(double d) => d.ToString("R", CultureInfo.InvariantCulture);
        static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
        #endregion
    }
}
