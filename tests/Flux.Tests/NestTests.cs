/*
 * Tests the nesting engine and the layouts it produces. Parts are built from closed polylines,
 * added to a job with min/max quantities on one sheet type, and nested by DoNesting. The tests
 * then check placements, nested counts, warnings, sequences, file and undo round trips, slice
 * lines and convex splitting. Most tests build their job through Job and IssueJob and share the
 * Config field. The New, Call and Panel helpers reach non-public panel and filter types through
 * reflection. Temporary folders are deleted in finally blocks, and FX.OutHook is reset the same
 * way, so one failing test leaves nothing behind for the others.
 */
namespace Flux.Tests;

public class NestTests
{
    /// <summary>
    /// The shared config. Its material name and the 2 match the MatlName and Thickness that
    /// MakePart gives every part. Tests that need a machine build their own CutConfig instead.
    /// </summary>
    readonly CutConfig Config = new(null, "Steel", 2);

    static Part MakePart(string name, params double[] xy)
    {
        // Pairs up the flat coordinate list, so point i is (xy[2i], xy[2i+1]) and a trailing odd
        // value is dropped by the integer division. For example, Rect("A", 100, 50) passes 8
        // values, giving (0,0), (100,0), (100,50) and (0,50), and Close joins the last point back
        // to the first.
        var pl = new Pline(Enumerable.Range(0, xy.Length / 2).Select(i => new Point2(xy[2 * i], xy[2 * i + 1]))).Close();
        var dwg = new Drawing2();
        // The part's drawing holds only this one closed polyline. NestInHoles adds a second one
        // afterwards as a hole.
        dwg.Entities.Add(new E2Pline(pl));
        var part = new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
        part.Info.Name = name;
        return part;
    }

    static Part Rect(string name, double w, double h) => MakePart(name, 0, 0, w, 0, w, h, 0, h);

    static NestPart Add(NestJob job, Part part, int min, int max)
    {
        // The NestPart is named after the part, and Add appends it to job.Parts. Call order
        // therefore fixes the index each test later uses, such as Parts[0] for the first part
        // added.
        var np = new NestPart(job, part, part.Info.Name);
        np.Quantity.Min = min;
        np.Quantity.Max = max;
        job.Parts.Add(np);
        return np;
    }

    NestJob Job(double w, double h, double margin, int sheets = 10)
    {
        // Every job gets a single sheet type with the same margin on all four sides. The sheets
        // count caps how many sheets of it the nesting may use (10 unless given).
        var job = new NestJob(Config) { Name = "T", Bridge = 4 };
        job.Sheets.Add(new NestSheet { Size = new Size2(w, h), Margin = new Margin2(margin, margin, margin, margin), Qty = sheets });
        return job;
    }

    /// <summary>The issue's job: 100x50 x4, 80x80 x3, an L x3 and a 900x50 on a 500x300 sheet, margin 10, gap 4</summary>
    NestJob IssueJob(string dir = null)
    {
        // The L polyline is 120 wide and 100 tall, with both arms 30 thick. Huge cannot fit in
        // either orientation: the 500 x 300 sheet less its 10 margins leaves 480 x 280, and 900
        // exceeds both.
        var job = Job(500, 300, 10);
        foreach (var (part, n) in new[] { (Rect("A", 100, 50), 4), (Rect("B", 80, 80), 3), (MakePart("L", 0, 0, 120, 0, 120, 30, 30, 30, 30, 100, 0, 100), 3), (Rect("Huge", 900, 50), 1) })
            if (dir == null)
                Add(job, part, n, n);
            else
            {   var file = Path.Combine(dir, part.Info.Name + ".fx");              // parts from files, as the job editor adds them
                // With a folder given, each part is saved as <name>.fx and added from that file.
                // The job then refers to the files, which is what the twin-line test relies on
                // when it deletes B.fx.
                Assert.True(part.SaveFX(file));
                var np = job.CheckAndAddPart(file, false).part;
                (np.Quantity.Min, np.Quantity.Max) = (n, n);
            }
        return job;
    }

    /// <summary>
    /// Reflection helpers for types the tests cannot name directly. The assembly is the one that
    /// defines Part, and Any covers instance members whether public or not.
    /// </summary>
    static readonly System.Reflection.Assembly Flux = typeof(Part).Assembly;
    const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
    /// <summary>
    /// The true makes GetType throw if the type is missing. The "+" in names such as
    /// "CLGroupGlob+CLGroupPlacement" is reflection's syntax for a nested type, and the Any flags
    /// let non-public constructors be used.
    /// </summary>
    static object New(string name, params object[] args) => Activator.CreateInstance(Flux.GetType("Flux." + name, true), Any, null, args, null);
    /// <summary>
    /// Searches the object's type and its direct base for the first method with this name and
    /// argument count. Same-arity overloads resolve to whichever is listed first, and static
    /// methods are never found because Any lacks Static.
    /// </summary>
    static object Call(object o, string name, params object[] args)
        => o.GetType().GetMethods(Any).Concat(o.GetType().BaseType.GetMethods(Any)).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
    static List<GElement> Panel(Glob glob)
    {
        var set = new List<GElement>();
        // The same new list is stored in TempSet and passed to GetUI. The caller reads back
        // whatever elements end up in it.
        glob.GetUI(glob.TempSet = set);
        return set;
    }

    [Fact]
    public void PlacementPanel_FollowsMovesOfItsPlacements()
    {
        var job = IssueJob();
        job.DoNesting(false, null);
        var lay = job.Patterns[0].Layout;
        // The array is cast to object so that the params object[] of New passes it as a single
        // constructor argument, rather than spreading the two placements into two arguments.
        var glob = (Glob)New("PlacementsGlob", (object)lay.Children.Take(2).ToArray());
        // Attached here and detached at the end. The bound and snap reads in between happen while
        // the panel is attached.
        Call(glob, "DoAttach", false);
        // The property is fetched once and read again after each change, so every GetValue returns
        // the bound as it stands at that moment.
        var bound = glob.GetType().GetProperty("SelectionBound", Any);
        double x = ((Bound2)bound.GetValue(glob)).XMin;                 // the panel keeps the selection's extent
        var corner = new Bound2(lay.Children[0].PartOutlines).GetCorner(ECorner.LeftBottom);
        string SnapAt(Point2 p)                                         // as the mouse over the panel's placements
        {   var snap = glob.GetType().GetProperty("Snap", Any).GetValue(glob);
            Call(snap, "Compute", p, 1.0);
            return snap.GetType().GetProperty("Snap").GetValue(snap).ToString();
        }
        Assert.NotEqual("None", SnapAt(corner));
        // Moving all content 50 along x must shift the panel's XMin by exactly 50.
        lay.MoveContent(new Vector2(50, 0));
        Assert.Equal(x + 50, ((Bound2)bound.GetValue(glob)).XMin, 6);
        Assert.Equal("None", SnapAt(corner));                           // nor does it snap where the parts were
        // A half turn about the origin sends the first placement to negative coordinates. The
        // bound must then be recomputed from both placements' outlines, not just shifted.
        lay.Children[0].RotateAbout(Point2.Zero, Math.PI);
        Assert.Equal(new Bound2(lay.Children.Take(2).SelectMany(a => a.PartOutlines)).XMin, ((Bound2)bound.GetValue(glob)).XMin, 6);
        Call(glob, "DoDetach", false);
    }

    [Fact]
    public void NestedCountsFollowDeleteInsertCopiesAndRemovedPatterns()
    {
        var job = IssueJob();
        job.DoNesting(false, null);
        var a = job.Parts[0];
        var pat = job.Patterns.First(p => p.Elements.Any(e => e.Part == a));
        // n is how many copies of A one sheet of this pattern carries. Nested counts over all
        // sheets, so a pattern run on Qty sheets contributes n * Qty.
        int n = pat.Elements.Count(e => e.Part == a), nested = a.Quantity.Nested;
        pat.Elements.First(e => e.Part == a).Pcmt.Remove();                   // the placement panel's Delete
        // Removing one placement takes one A off every sheet of the pattern, so the count drops by
        // pat.Qty. With Qty 1, it drops by 1.
        Assert.Equal(nested - pat.Qty, a.Quantity.Nested);
        Assert.True(new PartInserter(pat.Layout, job).Insert(a));             // the job editor's insert
        Assert.Equal(nested, a.Quantity.Nested);
        // Grouping two A placements into one must leave the nested count unchanged.
        Call(New("PlacementsGlob", (object)pat.Layout.Children.Where(c => c.PartID == a.UID).Take(2).ToArray()), "Group");   // the panel's Group
        Assert.Equal(nested, a.Quantity.Nested);
        pat.Qty += 1;                                                         // JobBar.UpdateCopies
        // One more sheet of the pattern adds its n copies of A.
        Assert.Equal(nested + n, a.Quantity.Nested);
        var thumbs = (IThumbnailsSource)pat.Layout;                           // a report's thumbnails of the layout
        Assert.Contains($"A x{n}", Enumerable.Range(0, thumbs.Count).Select(thumbs.GetCaption));
        job.Patterns.Remove(pat);                                             // JobBar.OnRemovePattern
        // After the pattern is removed, the count must equal the sum over the remaining patterns
        // only.
        Assert.Equal(job.Patterns.Sum(p => p.Qty * p.Elements.Count(e => e.Part == a)), a.Quantity.Nested);
        Assert.True(a.Quantity.Nested < nested);
        int left = a.Quantity.Nested;
        pat.Layout.Children.Clear();                                          // the removed layout, still in the editor, emptied
        // The removed pattern no longer counts, so emptying its layout must not move the count
        // again.
        Assert.Equal(left, a.Quantity.Nested);
    }

    [Fact]
    public void APartsOwnGapIsNoCollision()
    {
        var job = IssueJob();
        // Only the first part gets its own gap of 1. The other parts keep the job's settings.
        job.Parts[0].PartGap = 1;                                             // the CSV's gap column
        job.DoNesting(false, null);
        var lay = job.Patterns[0].Layout;
        var a = lay.Children.Where(c => c.PartID == job.Parts[0].UID).ToList();
        // Assumes the first two A placements are stacked, the second above the first, so the
        // vertical distance between their nest bounds is the part's gap.
        Assert.Equal(1, a[1].GetNestBound().YMin - a[0].GetNestBound().YMax, 6);    // nested 1 apart
        Assert.Equal(ECutStatus.None, lay.GetWarnings() & ECutStatus.Collisions);
        // Moving down by 0.5 leaves them 0.5 apart, less than the part's own gap of 1, so a
        // collision warning must now appear.
        a[1].Pt += new Vector2(0, -0.5);                                      // closer than its own gap

        Assert.NotEqual(ECutStatus.None, lay.GetWarnings() & ECutStatus.Collisions);
    }

    [Fact]
    public void StepperStepsByThePartAndGap_WhereverItIs()
    {
        var job = IssueJob();
        job.DoNesting(false, null);
        // One nested placement and one fresh placement at (500, 500) with angle 0. The expected
        // steps must be the same for both, whatever the position.
        foreach (var pc in new[] { job.Patterns[0].Layout.Children.First(c => c.PartID == job.Parts[0].UID),
                                   new FlatArranger.Placement(job.Parts[0].Part.CutTech, new Point2(500, 500), 0) })
        {   // as PlacementStepper.InIt
            var sel = new NestOutline([pc.Tech.NestOutline.Xformed(pc.Xfm)]);
            // The NFP of the selection with itself gives the step distances. 104 and 54 are A's
            // 100 and 50, each plus 4.
            Outline.GetStepValues(sel.ComputeNFP(sel), out double x0, out double y0, out double x1, out double y1);
            Assert.Equal((104, 54), (Math.Round(x0, 3), Math.Round(y0, 3)));
            Assert.Equal((104, 54), (Math.Round(x1, 3), Math.Round(y1, 3)));
        }
    }

    [Fact]
    public void LayoutFileAndUndoKeepGapPageGroupsAndFileName()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("lyt").FullName, "l.fxlyt");
        var job = IssueJob(Path.GetDirectoryName(file));
        job.DoNesting(false, null);
        var lay = job.Patterns[0].Layout;
        var mc = Machine.Get("1") as CutMachine;
        try
        {   lay.Config.Machine = mc;
            // Picks any page other than the current one, so finding it after loading shows the
            // page was saved rather than defaulted.
            var page = LaserDBBook.Get(mc.Id).Pages.First(p => p != lay.Config.LaserPage);
            lay.Config.LaserPage = page;
            lay.Config.SettingsNest.PartGap = 2;
            var b = lay.Children.Where(c => c.PartID == job.Parts[1].UID).ToList();
            // Moves the second B vertically by 2 minus the current distance. If they were 4 apart,
            // it moves by -2, leaving them exactly at the new PartGap of 2.
            b[1].Pt += new Vector2(0, 2 - (b[1].GetNestBound().YMin - b[0].GetNestBound().YMax));   // 2 apart
            Call(New("PlacementsGlob", (object)lay.Children.Take(2).ToArray()), "Group");          // the panel's Group
            // Here all warnings must be clear, not just collisions.
            Assert.Equal(ECutStatus.None, lay.GetWarnings());                                       // a group's parts are tooled
            int parts = lay.PartCount;
            Assert.True(lay.SaveFX(file));
            var back = Layout.Load(file);
            Assert.Equal(2, back.Config.SettingsNest.PartGap);
            Assert.Same(page, back.Config.LaserPage);
            Assert.Equal(parts, back.PartCount);
            Assert.Equal(ECutStatus.None, back.GetWarnings() & ECutStatus.Collisions);
            // The undo snapshot's layout must keep the file name and part count of the layout it
            // captured.
            var undone = new LayoutUndoSnapshot(null, lay, null, "x").Lay;                          // LayEditor.Capture, then Apply
            Assert.Equal(file, undone.Filename);
            Assert.Equal(parts, undone.PartCount);
        }
        finally { Directory.Delete(Path.GetDirectoryName(file), true); }
    }

    [Fact]
    public void LayoutSettings_OfferRouteAroundHolesWhenItIsOff()
    {
        var lay = new Layout(new CutConfig(Machine.Get("1") as CutMachine, "Steel", 2));
        // The filter is built via reflection around the layout. Its GetState answers per setting
        // and path.
        var filter = (ISheafEditFilter)New("LayoutAgent", lay);                    // the filter of the layout's Settings (SheafEdit)
        lay.SettingsLaserSeq.RouteAroundHoles = false;
        // With RouteAroundHoles off, its own entry must stay offered while AvoidLeft under the
        // same path is hidden.
        Assert.NotEqual(Sheaf.EState.Hidden, filter.GetState(SH.RouteAroundHoles, ".Cut.Sequence"));
        Assert.Equal(Sheaf.EState.Hidden, filter.GetState(SH.AvoidLeft, ".Cut.Sequence"));
    }

    [Fact]
    public void JobFileKeepsNestSettingsPageAndPartsFromOneFile()
    {
        var dir = Directory.CreateTempSubdirectory("job").FullName;
        try
        {   var a = Path.Combine(dir, "a.fx");
            Assert.True(Rect("a", 100, 50).SaveFX(a));
            var job = new NestJob(new CutConfig(Machine.Get("1") as CutMachine, "Steel", 2)) { Name = "T", Bridge = 4, Filename = Path.Combine(dir, "j.fxjob") };
            job.Sheets.Add(new NestSheet { Size = new Size2(500, 300), Margin = new Margin2(10, 10, 10, 10), Qty = 10 });
            var (first, _) = job.CheckAndAddPart(a, false);
            // Adding the same file again reports dup but still returns a second NestPart. The two
            // get independent quantities of 4 and 2.
            var (second, dup) = job.CheckAndAddPart(a, false);                 // the same file again, another order
            Assert.True(dup);
            (first.Quantity.Min, first.Quantity.Max, second.Quantity.Min, second.Quantity.Max) = (4, 4, 2, 2);
            job.Config.SettingsNest.SpreadOutLastLayout = true;
            job.Config.SettingsNest.LongPartsAcrossSlats = true;
            var page = LaserDBBook.Get("1").Pages.First(p => p != job.Config.LaserPage);
            job.Config.LaserPage = page;
            // The job is nested before saving, so the loaded job's nested counts can be compared
            // per part in list order.
            job.DoNesting(false, null);
            Assert.True(job.SaveFX(ESaveFX.None));
            var back = NestJob.LoadFX(job.Filename);
            Assert.True(back.Config.SettingsNest.SpreadOutLastLayout);
            Assert.True(back.Config.SettingsNest.LongPartsAcrossSlats);
            Assert.Same(page, back.Config.LaserPage);
            Assert.Equal([4, 2], back.Parts.Select(p => p.Quantity.Nested));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void JobEditorSave_IntoAMissingFolder_ReportsTheFailure()
    {
        var job = Job(500, 300, 10);
        // A fresh Guid in the folder name makes sure the folder does not exist, so Save must
        // return false.
        job.Filename = Path.Combine(Path.GetTempPath(), "no-such-dir-" + Guid.NewGuid().ToString("N"), "j.fxjob");
        Assert.False(new JobEditor(job).Save());                                    // so Closing asks again instead of closing
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NestInHoles(bool on)
    {
        var job = IssueJob();
        job.NestInHoles = on;                                                 // the Info tab's box
        // A 200 x 200 frame with an inner rectangle from 25 to 175, leaving a 150 x 150 hole. Add
        // returns the NestPart, and the hole is added to its part's drawing.
        Add(job, MakePart("Frame", 0, 0, 200, 0, 200, 200, 0, 200), 1, 1).Part.Dwg.Add(Pline.MakeRectangle(25, 25, 175, 175));
        job.Parts[^1].Priority = 0;                                           // the frame first
        job.DoNesting(false, null);
        var lay = job.Patterns[0].Layout;
        var frame = lay.Children.Single(c => c.PartID == job.Parts[^1].UID).GetNestBound();
        // The hole's bound is the frame's nest bound inset by 25 on each side, which assumes that
        // bound matches the frame's outline.
        var hole = new Bound2(frame.XMin + 25, frame.YMin + 25, frame.XMax - 25, frame.YMax - 25);
        Assert.Equal(on, lay.Children.Any(c => hole.Contains(c.GetNestBound())));
        var atoms = lay.Sequence.Atoms;                                       // what lies in the hole is cut before the frame
        // Every sequence atom lying in the hole must come before the frame's first atom. With
        // nesting in holes off, nothing lies there and the check passes with no items.
        Assert.All(atoms.Where(t => hole.Contains(t.Pcmt.GetNestBound())), t => Assert.True(atoms.IndexOf(t) < atoms.FindIndex(f => f.Pcmt.PartID == job.Parts[^1].UID)));
        Assert.Equal(ECutStatus.None, lay.GetWarnings() & (ECutStatus.Collisions | ECutStatus.OutsideSheet));
        // All parts but one are within range. Huge fits nowhere on this sheet.
        Assert.Equal(job.Parts.Count - 1, job.Parts.Count(p => !p.Quantity.NestedCountOutOfRange));
    }

    [Fact]
    public void LessNestPatterns()
    {
        (int, int) Patterns(bool less, int a)
        {   var job = IssueJob();
            job.LessNestPatterns = less;                                      // the Info tab's box
            job.Parts[0].Quantity.Min = job.Parts[0].Quantity.Max = a;
            // B and L keep their Min of 3 from IssueJob and now allow up to 4.
            job.Parts[1].Quantity.Max = job.Parts[2].Quantity.Max = 4;       // 3-4 wanted
            job.DoNesting(false, null);
            Assert.Equal(3, job.Parts.Count(p => !p.Quantity.NestedCountOutOfRange));
            return (job.Patterns.Count, job.Patterns.Sum(p => p.Qty));
        }
        // Compares pattern counts with and without the flag for 30 copies of A.
        Assert.True(Patterns(true, 30).Item1 < Patterns(false, 30).Item1);
        Assert.Equal((1, 1), Patterns(true, 4));                              // all on one sheet (the part too long for any left out)
        // fixed odd quantities: spread out on two sheets, B's seventh would take a third and no pattern is saved
        var odd = Job(500, 300, 10);
        Add(odd, Rect("A", 100, 50), 30, 30);
        Add(odd, Rect("B", 80, 80), 7, 7);
        odd.LessNestPatterns = true;
        odd.DoNesting(false, null);
        Assert.Equal((2, 2), (odd.Patterns.Count, odd.Patterns.Sum(p => p.Qty)));
        // The same odd job is re-nested with 90 copies of A and must still end with 2 patterns.
        odd.Parts[0].Quantity.Min = odd.Parts[0].Quantity.Max = 90;         // k >= 3: A spread with B over 5 sheets, B's rest on a 6th: 2 patterns (3 without)
        odd.DoNesting(false, null);
        Assert.Equal(2, odd.Patterns.Count);
    }

    [Fact]
    public void LessNestPatterns_OnAShortStock_NestsAsMany_AndAStoppedSecondRunLeavesTheFirst()
    {
        // Only 5 sheets are in stock, for 90 A and 7 B.
        var job = Job(500, 300, 10, 5);
        Add(job, Rect("A", 100, 50), 90, 90);
        Add(job, Rect("B", 80, 80), 7, 7);
        job.LessNestPatterns = true;
        job.DoNesting(false, null);                                           // 5 sheets: as without it (the spread nested B 5 of 7)
        Assert.Equal([90, 7], job.Parts.Select(p => p.Quantity.Nested));
        job.Sheets[0].Qty = 10;
        int n = 0;
        // n rises only on Nesting events, since && stops before ++n otherwise. The callback first
        // returns true at the sixth such event.
        job.DoNesting(false, (e, _) => e == NestJob.EProgress.Nesting && ++n > 5);   // Stop pressed in the second run (at its last pattern)
        Assert.Equal((3, 7), (job.Patterns.Count, job.Parts[1].Quantity.Nested));  // the first run's 3 patterns, not the stopped run's 2
    }

    [Fact]
    public void JobOutputs_IncludeTheMachinesReport_ForTheDesigner()
    {
        var job = IssueJob();
        job.Config.Machine = Machine.Get("1") as CutMachine;                  // the shipped laser names the shipped template
        job.DoNesting(false, null);
        var lay = job.Patterns[0].Layout;
        // Gives a machine-bound layout to check outputs against.
        lay.GenAllOutputs();                                                  // the licence refuses NC: no outputs
        Assert.Empty(lay.Outputs);
        // past the licence check, the layout's outputs add the report the machine names, for the layout's part
        Action link = null;
        string said = null;
        // The hook records the formatted text and the last Action among the arguments. The Action
        // is what the test later invokes as the link.
        FX.OutHook = (kind, text, args) => (said, link) = (string.Format(text, args), args.OfType<Action>().LastOrDefault());   // as MConsole.Out
        // The owner comes from the layout, or, if it has none, from the drawing behind the first
        // placement's original tech.
        try { ProgOutput.ReportOf(lay.Config.Machine, "job{1}.nc", lay.Owner ?? lay.PartPlacements.First().OriginalTech.Dwg.Owner); }
        finally { FX.OutHook = null; }
        // The expected text carries .pdf where the name passed in had .nc.
        Assert.Equal("*job{1}.pdf*", said);                                   // the console makes a link of the text between asterisks
        ProgOutput po = null;
        // The predicate stores the first WASPExport ProgOutput it sees in po. The assignment
        // inside != null always yields true for a matched output.
        Hub.RegisterEditor(doc => doc is ProgOutput { Kind: ProgOutput.EKind.WASPExport } rep && (po = rep) != null);
        link();                                                               // the console's link: Hub.Edit of the output
        Assert.False(File.Exists(po.OutputFile));                             // so Hub.Edit opens the designer with the template
        var report = Report.Load(po.TemplateFile);                            // as UI.ProgOutputEditorFactory
        // The report's source maps "Part" to the output's part. Running it must produce one result
        // whose texts include that part's display name.
        report.Source = new() { ["Part"] = po.Part };
        var dev = new ReportTests.Recorder();
        Assert.Equal(1, report.Run(dev));
        Assert.Contains(dev.Texts, a => a.Text == po.Part.DisplayName);
    }

    [Fact]
    public void CommonLinePartsArePairedAndCutOnceOnTheSharedEdge()
    {
        var dir = Directory.CreateTempSubdirectory("cl").FullName;
        try
        {   var job = IssueJob(dir);
            // Marking only A, which has 4 copies, gives 2 twin groups.
            job.Parts[0].Commonline = true;                                   // the CSV's "Twin line" column
            job.DoNesting(false, null);
            var lay = job.Patterns[0].Layout;
            var twins = lay.Children.Where(c => c.Tech is CLGroup).ToList();
            Assert.Equal(2, twins.Count);
            Assert.Equal(4, job.Parts[0].Quantity.Nested);
            Assert.Equal(ECutStatus.None, lay.GetWarnings());
            var cl = (CLGroup)twins[0].Tech;
            var common = Assert.Single(cl.Steps.OfType<CLLaserCut>(), a => a.Type == CLLaserCut.EType.CommonLine);
            // The shared edge is A's 100-long side, cut once.
            Assert.Equal(100, common.Contour.Perimeter, 6);                   // the long edge, once for both
            // The pair's outline covers both rectangles, 2 * 100 * 50 = 10000.
            Assert.Equal(2 * 100 * 50, ((IStepCollection)cl).NestOutline.OriginalOutline.Plines.Sum(a => a.Area), 6);
            Assert.Equal(2, lay.Sequence.Atoms.Count(a => a.Step == common));      // cut once per pair

            // A single placement goes through params as one argument, unlike the arrays passed
            // elsewhere.
            var placement = (Glob)New("PlacementsGlob", twins[0]);             // its panel leads to the twin-line tooling
            Assert.Contains(Panel(placement), e => e.Tag == EGTag.TwinlineTooling);
            var clPanel = (Glob)New("CLGroupGlob", New("CLGroupGlob+CLGroupPlacement", twins[0]));
            Assert.All(Panel(clPanel).OfType<GButton>(), e => Assert.False(e.Disabled));
            // Making the pair one piece must leave exactly one microjoint point, and the file
            // round trip below must keep it.
            cl.MakeOnePiece();
            Assert.Single(cl.GetTwinlineMicrojointPoints());

            var file = Path.Combine(dir, "l.fxlyt");
            Assert.True(lay.SaveFX(file));
            var back = Layout.Load(file).Children.Where(c => c.Tech is CLGroup { PartCount: 2 }).ToList();
            Assert.Equal(2, back.Count);
            Assert.Single(((CLGroup)back[0].Tech).GetTwinlineMicrojointPoints());           // the panel's joints kept
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void LayoutFile_ATwinWhosePartIsGone_LeavesThePairBeforeItsJoints()
    {
        var dir = Directory.CreateTempSubdirectory("cl").FullName;
        try
        {   var job = IssueJob(dir);
            job.Parts[0].Commonline = job.Parts[1].Commonline = true;        // the CSV's "Twin line" column
            job.DoNesting(false, null);
            var lay = job.Patterns[0].Layout;
            var a = lay.Children.Last(c => c.Tech is CLGroup && c.PartID == job.Parts[0].UID);
            var b = lay.Children.First(c => c.Tech is CLGroup && c.PartID == job.Parts[1].UID);
            // Remove then Insert after A's last twin places B's pair directly behind it in the
            // child list, so it is saved right after.
            lay.Children.Remove(b);                                           // B's pair saved right after A's last
            lay.Children.Insert(lay.Children.IndexOf(a) + 1, b);
            ((CLGroup)a.Tech).MakeOnePiece();
            var file = Path.Combine(dir, "l.fxlyt");
            Assert.True(lay.SaveFX(file));
            // With B's file gone, loading must still give the first twin group A's single joint.
            File.Delete(Path.Combine(dir, "B.fx"));                           // B's part file moved away
            var back = Layout.Load(file).Children.First(c => c.Tech is CLGroup);
            Assert.Single(((CLGroup)back.Tech).GetTwinlineMicrojointPoints());      // A's joints, not B's
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void NestingKeepsMarginAndGapAndMeetsQuantities()
    {
        var job = Job(500, 300, 10);
        Add(job, Rect("A", 100, 50), 4, 4);
        Add(job, Rect("B", 80, 80), 2, 3);
        Add(job, MakePart("L", 0, 0, 120, 0, 120, 30, 30, 30, 30, 100, 0, 100), 3, 3);
        Add(job, Rect("Huge", 900, 50), 1, 1);
        job.DoNesting(false, null);

        var parts = job.Parts.ToList();
        Assert.All(parts.Take(3), p => Assert.True(p.Quantity.Nested >= p.Quantity.Min && p.Quantity.Nested <= p.Quantity.Max));
        Assert.Equal(0, parts[3].Quantity.Nested);                          // reported: still required
        Assert.Equal(1, parts[3].Quantity.Required);
        // The sheet less its 10 margins, from 10..490 by 10..290, widened by 1e-6 for rounding.
        var region = new Bound2(10, 10, 490, 290).InflatedL(1e-6);
        foreach (var pat in job.Patterns)
        {   var pcs = pat.Layout.Children.ToList();
            Assert.All(pcs, p => Assert.True(region.Contains(p.GetNestBound())));
            // Growing each outline by 1.99 makes two of them overlap only if they were closer than
            // 3.98, that is, closer than the job's 4.
            var grown = pcs.Select(p => new Outline(p.PartOutlines).Inflated(1.99)).ToList();
            for (int i = 0; i < grown.Count; i++)
                for (int j = i + 1; j < grown.Count; j++)
                    Assert.False(grown[i].Overlaps(grown[j]));
            // Any warning except NoTooling fails the test, since parts here may be untooled.
            Assert.Equal(ECutStatus.None, pat.Layout.GetWarnings() & ~ECutStatus.NoTooling);
        }
        // Every nested copy sits on some sheet: parts per sheet times sheet count, summed over
        // patterns.
        Assert.Equal(job.Parts.Sum(p => p.Quantity.Nested), job.Patterns.Sum(p => p.PartsOnSheet * p.Qty));
    }

    [Theory]
    [InlineData(NestPart.ERotationConstraints.A360, false)]
    [InlineData(NestPart.ERotationConstraints.A90E360, true)]
    public void RotationLimitsAndPartsThatFitNowhere(NestPart.ERotationConstraints rot, bool fits)
    {
        // A 100 x 300 sheet with no margin. The 250 x 40 part cannot lie flat (250 > 100) and fits
        // only turned a quarter, as 40 x 250.
        var job = Job(100, 300, 0);
        var np = Add(job, Rect("Long", 250, 40), 1, 1);
        np.Rotate = rot;
        // Tooling is prepared before the inserter is asked for a suggestion.
        np.PrepTooling();
        var lay = job.Sheets[0].MakeLayout(Config);
        var ins = new PartInserter(lay, job);
        var s = ins.SuggestInsert(np);
        // With the first constraint no suggestion is made. With the second, the suggestion is the
        // quarter turn checked below.
        Assert.Equal(fits, s != null);
        if (fits)
        {   Assert.Equal(Math.PI / 2, s.Insert.Angle, 6);
            Assert.True(ins.Insert(np));
            Assert.True(new Bound2(0, 0, 100, 300).InflatedL(1e-6).Contains(lay.Children[0].GetNestBound()));
        }
    }

    [Fact]
    public void GrainKeepsPartAlongSheet()
    {
        var job = Job(400, 400, 0);
        job.Sheets[0].Grain = EGrain.Horizontal;
        var np = Add(job, Rect("G", 300, 20), 1, 1);
        np.Grain = EGrain.Vertical;                                          // only 90/270 keep it along the sheet
        np.PrepTooling();
        var p = new PartInserter(job.Sheets[0].MakeLayout(Config), job).SuggestInsert(np);
        // Taking the angle modulo pi accepts both 90 and 270 degrees.
        Assert.Equal(Math.PI / 2, p.Insert.Angle % Math.PI, 6);
    }

    [Fact]
    public void IdenticalSheetsAreOnePatternWithACount()
    {
        // A 210 x 100 sheet holds two 100 x 100 parts side by side (200 <= 210), so 6 parts need 3
        // identical sheets.
        var job = Job(210, 100, 0, sheets: 5);
        Add(job, Rect("H", 100, 100), 6, 6);
        job.DoNesting(false, null);
        var pat = Assert.Single(job.Patterns);
        Assert.Equal(3, pat.Qty);
        Assert.Equal(2, pat.PartsOnSheet);
        Assert.Equal(6, job.Parts[0].Quantity.Nested);
    }

    [Fact]
    public void MovingAndRotatingAPlacement()
    {
        var lay = new Layout(Config) { SheetSize = new Size2(1000, 1000) };
        var part = Rect("R", 100, 50);
        part.DoSwitchToCutting(EDoFlags.Silent, null, null);
        var tech = new FlatTech(part.Dwg, Config);
        var pc = new FlatArranger.Placement(tech, new Point2(200, 100), 0, false);
        lay.Children.Add(pc);
        Assert.Same(lay, pc.Owner);
        // The 100 x 50 rectangle at (200, 100) spans x 200..300 and y 100..150. A quarter turn
        // about that point maps (x, y) to (200 - (y - 100), 100 + (x - 200)), giving x 150..200
        // and y 100..200.
        pc.RotateAbout(new Point2(200, 100), Math.PI / 2);
        var b = pc.GetNestBound();
        Assert.Equal(150, b.XMin, 6); Assert.Equal(200, b.XMax, 6); Assert.Equal(100, b.YMin, 6); Assert.Equal(200, b.YMax, 6);
        pc.Mirror();
        Assert.True(pc.Mirrored);
        // Mirroring keeps the bound's x midpoint at 175.
        Assert.Equal(175, pc.GetNestBound().Midpoint.X, 6);
        var p2 = new FlatArranger.Placement(tech, new Point2(10, 0), 0, false).Prepend(pc);
        // Prepend applies p2's own offset of (10, 0) first and then pc's transform, so p2 at (3,
        // 4) lands where pc puts (13, 4).
        Assert.True(p2.Xfm.Apply(new Point2(3, 4)).EQ(pc.Xfm.Apply(new Point2(13, 4)), 1e-9));
        lay.MoveContent(new Vector2(5, 0));
        // MoveContent shifts the midpoint by the 5 moved, from 175 to 180.
        Assert.Equal(180, pc.GetNestBound().Midpoint.X, 6);
    }

    [Fact]
    public void LayoutSaveLoadRoundTripAndCsvImport()
    {
        var dir = Directory.CreateTempSubdirectory("nest").FullName;
        var a = Path.Combine(dir, "a.fx");
        Assert.True(Rect("a", 60, 40).SaveFX(a));
        // the part list as JobBar reads it: path, min-max, priority, rotation
        var job = Job(300, 200, 5);
        // The second line names the same file, so it comes back as a duplicate and is skipped. The
        // single part keeps 2-3.
        foreach (var line in new[] { "a.fx,2-3,1,d0", "a.fx,1,2,free" })
        {   var c = line.SplitCSV(',');
            Assert.True(c[1].TryParseRange(out int min, out int max));
            // The relative path is resolved against the temp folder, as the part list's folder
            // would be.
            var (np, dup) = job.CheckAndAddPart(Path.GetFullPath(c[0], dir), true);
            if (dup) continue;
            (np.Quantity.Min, np.Quantity.Max) = (min, max);
        }
        var only = Assert.Single(job.Parts);
        Assert.Equal(ENestPartState.Valid, only.State);
        Assert.Equal((2, 3), (only.Quantity.Min, only.Quantity.Max));

        job.DoNesting(false, null);
        var lay = job.Patterns[0].Layout;
        // A mirrored placement and a measure point are added so the round trip has both to keep.
        lay.Children[0].Mirror();
        lay.AddMeasurePt(new SheetMeasurePt(new Point2(0, 0)));
        var file = Path.Combine(dir, "l.fxlyt");
        Assert.True(lay.SaveFX(file));
        var back = Layout.Load(file);
        Assert.Equal(lay.SheetSize, back.SheetSize);
        Assert.Equal(lay.SheetMargin, back.SheetMargin);
        Assert.True(back.MeasurePts.Single().Pt.EQ(new Point2(0, 0), 1e-9));
        Assert.Equal(lay.Children.Count, back.Children.Count);
        // Compares by index, so the load must keep the placements in their saved order.
        for (int i = 0; i < lay.Children.Count; i++)
        {   Assert.Equal(lay.Children[i].Mirrored, back.Children[i].Mirrored);
            Assert.True(lay.Children[i].GetNestBound().Midpoint.EQ(back.Children[i].GetNestBound().Midpoint, 1e-9));
        }
        job.Filename = Path.Combine(dir, "j.fxjob");
        Assert.True(job.SaveFX(ESaveFX.None));
        var job2 = NestJob.LoadFX(job.Filename);
        Assert.Equal(job.Patterns.Sum(a => a.Qty), job2.Patterns.Sum(a => a.Qty));
        Assert.Equal(only.Quantity.Nested, job2.Parts[0].Quantity.Nested);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void LayEditorSave_IntoAMissingFolder_ReportsTheFailure()
    {
        var lay = new Layout(Config) { Filename = Path.Combine(Path.GetTempPath(), "no-such-dir-" + Guid.NewGuid().ToString("N"), "l.fxlyt") };
        Assert.False(new LayEditor(lay).Save());                                    // so Closing asks again instead of closing
    }

    [Fact]
    public void NestedDxfExportReadsBack()
    {
        var job = Job(400, 300, 0, sheets: 1);
        var dwg = new Drawing2();
        // The second Add takes two points and a flag, forming the curved side. The area check
        // after export is what shows it comes back.
        dwg.Entities.Add(new E2Pline(new Pline().Add(new Point2(0, 0)).Add(new Point2(100, 0), new Point2(100, 50), true).Add(new Point2(100, 100)).Add(new Point2(0, 100)).Close()));
        var part = new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
        Add(job, part, 2, 2);
        job.DoNesting(false, null);
        var file = Path.Combine(Directory.CreateTempSubdirectory("dxf").FullName, "n.dxf");
        job.ExportNestedDXFs(file);
        var back = new DXFReader(file, null).Load();
        var lay = job.Patterns[0].Layout;
        var want = lay.GetExportPlines().ToList();
        Assert.Equal(want.Count, back.E2Plines.Count());
        Assert.Equal(want.Sum(a => a.Pline.Area), back.E2Plines.Sum(a => a.Pline.Area), 6);     // the bulges keep the arcs
        Assert.Contains(back.Layers, l => l.Name == "Sheet");
        // The loaded drawing must lie within the bound of the exported polylines, widened by 1e-6.
        Assert.True(new Bound2(want.Select(a => a.Pline)).InflatedL(1e-6).Contains(back.Bound));
    }

    [Fact]
    public void UndoDiffsRestoreTheLayout()
    {
        // The states include one change, a growth, a shrink to one byte and an empty array.
        byte[][] states = [[1, 2, 3, 4, 5], [1, 2, 9, 4, 5], [1, 2, 9, 4, 5, 6, 7], [7], []];
        var chain = new List<DiffStream>();
        // Six rounds of the five states give 30 diffs, each made against the one before, or
        // against Empty for the first.
        foreach (var s in Enumerable.Repeat(states, 6).SelectMany(a => a))      // past the full copy every 16th
            chain.Add(DiffStream.Create(s, chain.LastOrDefault() ?? DiffStream.Empty));
        for (int i = 0; i < chain.Count; i++)
            Assert.Equal(states[i % states.Length], chain[i].Data);

        var job = Job(300, 200, 5, sheets: 1);
        Add(job, Rect("u", 60, 40), 3, 3);
        job.DoNesting(false, null);
        var lay = job.Patterns[0].Layout;
        // The snapshot is taken before the rotation, so loading it must give back the earlier
        // angle.
        var snap = DiffStream.Create(new AuWriter(new LayPackage(lay)).Save().Data, DiffStream.Empty);
        double angle = lay.Children[0].Angle;
        lay.Children[0].RotateAbout(Point2.Zero, 1);
        var pack = (LayPackage)new AuReader(new ByteStm(snap.Data)).Load();
        Assert.Single(pack.Parts);
        Assert.Equal(3, pack.Lay.Children.Count);
        Assert.Equal(angle, pack.Lay.Children[0].Angle, 9);
        // The loaded package holds its own tech, not the live layout's instance.
        Assert.NotSame(lay.Children[0].Tech, pack.Lay.Children[0].Tech);
    }

    [Fact]
    public void RewinderKeepsTheBestAndChangesTheJobOnlyWhenApplied()
    {
        var job = Job(300, 200, 0, sheets: 20);
        Add(job, Rect("a", 130, 70), 5, 5);
        Add(job, MakePart("L", 0, 0, 120, 0, 120, 30, 30, 30, 30, 100, 0, 100), 4, 4);
        // using disposes the rewinder at the end of the test.
        using var rw = new NestJob.AutoRewinder(job, job.Sheets[0]);
        rw.Start(false);
        Assert.Equal(NestJob.AutoRewinder.EState.Done, rw.State);
        // Until ApplyResult, the job keeps no patterns and no nested counts.
        Assert.Empty(job.Patterns);
        Assert.All(job.Parts, p => Assert.Equal(0, p.Quantity.Nested));
        job.DoNesting(false, null);
        // Sheets used, less the unused share of the last sheet. For example, 3 sheets with the
        // last 40% used give 3 - 0.6 = 2.4.
        double plain = job.Patterns.Sum(a => a.Qty) - (1 - job.Patterns[^1].LengthUtilization);
        Assert.True(rw.SheetUsage <= plain + 1e-9);
        rw.ApplyResult(null);
        Assert.All(job.Parts, p => Assert.False(p.Quantity.NestedCountOutOfRange));
    }

    [Fact]
    public void SliceLine_RunsAcrossTheSheet()
    {
        var lay = new Layout(Config) { SheetSize = new Size2(1000, 500) };
        // A vertical line through (300, 200) is extended to the sheet's full height, from y 0 to
        // 500.
        var sc = lay.AddSliceLine(new Point2(300, 200), Math.PI / 2, -1);
        Assert.True(sc.A.EQ(new Point2(300, 0)) && sc.B.EQ(new Point2(300, 500)));
        // A point at y 600 lies outside the 500-high sheet, so no line is added.
        Assert.Null(lay.AddSliceLine(new Point2(300, 600), 0, -1));
        Assert.Same(sc, Assert.Single(lay.Steps));
    }

    [Fact]
    public void SliceLine_SuppressedAndBack_StandsWhereItStood()
    {
        var lay = new Layout(Config) { SheetSize = new Size2(1000, 500) };
        // Owner of the returned cut is the slice line itself, which is what gets suppressed.
        var line = lay.AddSliceLine(new Point2(300, 200), Math.PI / 2, -1).Owner;
        var other = lay.AddSliceLine(new Point2(600, 200), Math.PI / 2, -1);
        line.Supressed = true;                                                // the slice line panel's Delete
        Assert.Same(other, Assert.Single(lay.Steps));
        line.Supressed = false;
        Assert.Equal(2, lay.Steps.Count);
        // The restored line's cut is back first in the steps, at its old x.
        Assert.True(((SliceCut)lay.Steps[0]).A.EQ(new Point2(300, 0)));
    }

    [Fact]
    public void SliceLineSegments_StopShortOfParts_AndFlip()
    {
        var lay = new Layout(Config) { SheetSize = new Size2(1000, 500) };
        var part = Rect("R", 100, 50);
        part.DoSwitchToCutting(EDoFlags.Silent, null, null);
        // The rectangle spans x 400..500 and y 100..150, across the line's x of 450.
        lay.Children.Add(new FlatArranger.Placement(new FlatTech(part.Dwg, Config), new Point2(400, 100), 0));
        new SkeletonSettings(Config).SliceJointGapPart = 2;
        var line = new SheetSliceAdapter.SliceLine(lay, new Point2(450, 300), Math.PI / 2);
        var cuts = line.SegmentTooling;
        // With a part gap of 2, the line stops at 98 below the part and resumes at 152 above it,
        // giving two segments.
        Assert.Equal(2, cuts.Count);
        Assert.True(cuts[0].A.EQ(new Point2(450, 0)) && cuts[0].B.EQ(new Point2(450, 98)));
        Assert.True(cuts[0].StartsOnSheetEdge && !cuts[0].EndsOnSheetEdge && cuts[0].Owner == line);
        Assert.True(cuts[1].A.EQ(new Point2(450, 152)) && cuts[1].EndsOnSheetEdge);
        line.FlipDirection();
        // After flipping, the upper segment comes first and is marked reversed.
        Assert.True(line.SegmentTooling[0].A.EQ(new Point2(450, 152)) && line.SegmentTooling[0].Reversed);
        Assert.False(line.IsFinalCut);
    }

    [Fact]
    public void Convexify_CutsARingIntoConvexPieces()
    {
        var ring = new[] { Pline.MakeRectangle(0, 0, 100, 100), Pline.MakeRectangle(20, 30, 80, 70) };
        var pieces = Convexifier.Convexify(ring);
        // The pieces must cover the ring: 100 * 100 less the 60 * 40 hole = 7600.
        Assert.Equal(100 * 100 - 60 * 40, pieces.Sum(a => a.Area), 6);
        Assert.All(pieces, a => Assert.True(a.Count <= 4 && a.Winding == EWinding.CCW));
    }
}
