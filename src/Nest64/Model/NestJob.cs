using System.Globalization;

namespace Flux
{
    /// <summary>A nest job: the parts wanted (with quantity ranges, priorities, rotation and grain limits), the sheets
    /// to cut them from, and the patterns (layouts with sheet counts) nesting made; saved as .fxjob.</summary>
    public partial class NestJob
    {
        public enum EProgress { Preparing, Nesting, Grouping, Done }

        public NestJob(CutConfig config)
        {
            Config = config;
            Patterns.Changed += (_, e) =>
            {   if (e.Action == AListAction.Remove) Patterns[e.Index].UnTrackLayout();      // a removed pattern no longer counts
                else Patterns[e.Index].TrackLayout(false);
                CountNested(e.Action == AListAction.Remove ? Patterns[e.Index] : null);
            };
        }

        /// <summary>Counts each part's placements on the patterns (times their sheets), leaving out gone</summary>
        public void CountNested(NestPattern gone = null)
        {
            foreach (var p in Parts)
                p.Quantity.Nested = Patterns.Where(a => a != gone).Sum(a => a.Qty * a.Elements.Sum(e => e.Part == p ? e.Pcmt.PartCount : 0));
        }

        public CutConfig Config { get; }
        public string Name { get; set; }
        public string Filename { get; set; }
        public bool Modified { get; set; }
        public bool Diagnostic => Filename?.EndsWith("diag", StringComparison.OrdinalIgnoreCase) == true;
        /// <summary>Gap between parts (the configuration's nesting setting)</summary>
        public float Bridge { get => Config.SettingsNest.PartGap; set => Config.SettingsNest.PartGap = value; }
        public ECorner StartCorner { get; set; }
        public bool NestInHoles { get; set; }
        /// <summary>Prefer fewer different patterns (a layout's parts spread evenly over the sheets it is cut on)</summary>
        public bool LessNestPatterns { get; set; }

        public AList<NestPart> Parts { get; } = new();
        public AList<NestSheet> Sheets { get; } = new();
        public AList<NestPattern> Patterns { get; } = new();

        /// <summary>The parts that can be nested</summary>
        public IEnumerable<NestPart> GoodParts => Parts.Where(a => a.State == ENestPartState.Valid);
        public NestPart GetPart(int uid) => Parts.FirstOrDefault(a => a.UID == uid);
        public void UpdatePartIndex() { for (int i = 0; i < Parts.Count; i++) Parts[i].Index = i; }

        #region Parts
        /// <summary>Loads a part file into the job (hasDups: the file was in the job already; with checkForDuplicates
        /// it is then not added again)</summary>
        public (NestPart part, bool hasDups) CheckAndAddPart(string path, bool checkForDuplicates)
        {
            var dup = Parts.FirstOrDefault(a => string.Equals(a.Filename, path, StringComparison.OrdinalIgnoreCase));
            if (dup != null && checkForDuplicates)
                return (dup, true);
            var np = new NestPart(this, IsContext ? null : NestPart.LoadPart(path, Config), path) { Index = Parts.Count };
            Parts.Add(np);
            Modified = true;
            return (np, dup != null);
        }

        /// <summary>Adds the parts listed in an assembly file (one part file a line, relative to it)</summary>
        public bool AddPartsFromAssembly(string path)
        {
            if (!File.Exists(path)) return false;
            var dir = Path.GetDirectoryName(path);
            var files = File.ReadAllLines(path).Select(a => a.Trim()).Where(a => a.Length > 0).Select(a => Path.GetFullPath(a, dir)).ToList();
            var added = files.Select(f => CheckAndAddPart(f, false).part).ToList();
            return added.Count > 0 && added.All(a => a.Part != null);
        }

        /// <summary>Adds a saved layout as a sheet with its pattern</summary>
        public bool CheckAndAddNestedLyt(string path)
        {
            var lay = File.Exists(path) ? Layout.Load(path) : null;
            if (lay == null) return false;
            var sheet = new NestSheet { Size = lay.SheetSize, Margin = lay.SheetMargin, Grain = lay.SheetGrain, Qty = lay.Copies };
            sheet.SheetContours.AddRange(lay.SheetContours);
            Sheets.Add(sheet);
            Patterns.Add(new NestPattern(this, sheet, lay) { Qty = lay.Copies });
            Modified = true;
            return true;
        }

        public void RemovePart(NestPart np)
        {
            Patterns.ForEach(a => a.RemoveParts([np]));
            Parts.Remove(np);
            UpdatePartIndex();
            Modified = true;
        }

        /// <summary>Makes the cutting technologies and nest outlines of the parts ahead of nesting</summary>
        public static void PrecomputeNestData(IEnumerable<NestPart> parts)
        {
            foreach (var p in parts)
            {   p.PrepTooling();
                _ = ((IStepCollection)p.Part?.CutTech)?.NestOutline.HalfBridgeOutline;
            }
        }
        #endregion

        #region Nesting
        /// <summary>Nests the parts on the sheets (see Nester): each new layout is filled first with the parts still
        /// short of their minimum, by priority then largest first, then with the parts short of their maximum; it is
        /// cut on as many sheets as keep every part within its maximum while some part still needs it. Layouts are
        /// made while parts need more and sheets are left. progress is told how far it is and returns true to stop.
        /// With keepPatterns the patterns made before stay (and count).</summary>
        public void DoNesting(bool keepPatterns, Func<EProgress, double, bool> progress)
        {
            progress ??= (_, _) => false;
            progress(EProgress.Preparing, 0);
            PrecomputeNestData(Parts.Where(a => a.State == ENestPartState.Invalid));
            var parts = GoodParts.OrderBy(a => a.Priority).ThenByDescending(a => a.Part.Dwg.Bound.Area).ToList();
            List<NestPattern> kept = keepPatterns ? Patterns.ToList() : [], patterns = null;
            int missing = 0;
            bool stopped = false;
            foreach (bool all in LessNestPatterns ? [false, true] : new[] { false })   // fewer patterns: spread also where its sheets leave parts over, kept if that makes fewer
            {   if (patterns != null && progress(EProgress.Nesting, 1)) break;   // stopped: the first run stays
                var made = kept.ToList();
                foreach (var p in Parts) p.Quantity.Nested = 0;
                foreach (var pat in made)
                    foreach (var e in pat.Elements) e.Part.Quantity.Nested += pat.Qty * e.Pcmt.PartCount;
                int total = Math.Max(1, parts.Sum(a => a.Quantity.Required));
                Nest(parts, Sheets, made, () => stopped = progress(EProgress.Nesting, 1 - (double)parts.Sum(a => a.Quantity.Required) / total), all);
                int left = parts.Sum(a => a.Quantity.Required);
                if (patterns == null || !stopped && made.Count < patterns.Count && left <= missing)   // never with more parts short, nor stopped
                    (patterns, missing) = (made, left);
            }
            progress(EProgress.Grouping, 1);
            Patterns.Clear();
            Patterns.AddRange(Group(patterns));
            CountNested();
            if (Config.SettingsNest.SpreadOutLastLayout && Patterns.Count > 0)
                Patterns[^1].Layout.SpreadOut();
            Modified = true;
            progress(EProgress.Done, 1);
        }

        /// <summary>Adds patterns of the sheets (those in patterns count as used) while parts are short of their
        /// minimum and a sheet is left, adding to the parts' nested counts; step is called after each pattern and
        /// returns true to stop</summary>
        void Nest(List<NestPart> parts, IEnumerable<NestSheet> sheets, List<NestPattern> patterns, Func<bool> step, bool all = false)
        {
            var used = new Dictionary<NestSheet, int>();
            foreach (var pat in patterns)
                used[pat.Sheet] = used.GetValueOrDefault(pat.Sheet) + pat.Qty;
            bool stopped = false;
            while (!stopped && parts.Any(a => a.Quantity.Required > 0))
            {   var needed = parts.Where(a => a.Quantity.Required > 0).ToList();
                Layout lay = null;
                NestSheet sheet = null;
                foreach (var s in sheets.OrderBy(a => a.Priority).Where(a => used.GetValueOrDefault(a) < a.Qty))
                {   lay = s.MakeLayout(Config);
                    var counts = Fill(lay, parts, a => a.Quantity.Required);
                    // fewer patterns: the parts the sheet takes spread evenly over the k sheets (by area) it is then cut on
                    double Area(NestPart p) => p.Part.Dwg.Bound.Area;
                    int k = LessNestPatterns && counts.Count > 0 ? Math.Min(s.Qty - used.GetValueOrDefault(s),
                        (int)Math.Ceiling(counts.Sum(c => c.Key.Quantity.Required * Area(c.Key)) / counts.Sum(c => c.Value * Area(c.Key)) - 1e-9)) : 1;
                    var spread = k > 1 ? s.MakeLayout(Config) : null;
                    if (spread != null && Fill(spread, parts, a => Math.Min((a.Quantity.Required + k - 1) / k, (a.Quantity.Max - a.Quantity.Nested) / k)) is { Count: > 0 } got
                        && (all || counts.Keys.All(a => a.Quantity.Required <= k * got.GetValueOrDefault(a))))   // kept only if its k sheets make all the sheet takes: else no pattern is saved
                    {   (lay, sheet) = (spread, s);
                        break;
                    }
                    if (counts.Count > 0)
                    {   Fill(lay, parts, a => a.Quantity.Max - a.Quantity.Nested - counts.GetValueOrDefault(a));
                        sheet = s;
                        break;
                    }
                }
                if (sheet == null) break;                                        // nothing left fits on any sheet left
                var inLay = lay.Children.GroupBy(a => a.PartID).ToDictionary(g => GetPart(g.Key), g => g.Sum(a => a.PartCount));
                int qty = 0;
                do
                {   qty++;
                    foreach (var (p, n) in inLay) p.Quantity.Nested += n;
                }
                while (used.GetValueOrDefault(sheet) + qty < sheet.Qty && inLay.All(a => a.Key.Quantity.Nested + a.Value <= a.Key.Quantity.Max)
                       && inLay.Any(a => a.Key.Quantity.Required > 0));
                used[sheet] = used.GetValueOrDefault(sheet) + qty;
                lay.Copies = qty;
                lay.Name = $"{Name} {patterns.Count + 1}";
                patterns.Add(new NestPattern(this, sheet, lay) { Qty = qty });
                lay.RecomputeCollisions();
                stopped = step();
            }
        }

        /// <summary>Places copies of the parts (as many as want(part) says, less those placed already) where they
        /// fit; the number placed per part</summary>
        Dictionary<NestPart, int> Fill(Layout lay, List<NestPart> parts, Func<NestPart, int> want)
        {
            var nester = new Nester(lay, StartCorner, NestInHoles);
            var counts = new Dictionary<NestPart, int>();
            foreach (var p in parts)
                for (int n = want(p) - counts.GetValueOrDefault(p); n > 0; n--)
                {   FlatArranger.Placement Place(IStepCollection tech) => tech == null ? null : nester.Place(tech,
                        Config.SettingsNest.LongPartsAcrossSlats ? Nester.AcrossSlats(tech, p.Angles) : p.Angles, p.Grain, p.PartGap > 0 ? p.PartGap : -1);
                    var pc = Place(p.Commonline && n >= 2 ? CLGroup.Pair(p.Part, Config) : null) ?? Place(p.Part.CutTech);   // common lines: two at once
                    if (pc == null) break;
                    lay.Children.Add(pc);
                    counts[p] = counts.GetValueOrDefault(p) + pc.PartCount;
                    n -= pc.PartCount - 1;
                }
            return counts;
        }

        /// <summary>Patterns of the same sheet with the same placements become one, their counts added</summary>
        static List<NestPattern> Group(List<NestPattern> patterns)
        {
            string Key(NestPattern p) => string.Join(";", p.Layout.Children.Select(c => $"{c.PartID}:{c.Pt.X:F3},{c.Pt.Y:F3},{c.Angle:F4},{c.Mirrored}").Order());
            var res = new List<NestPattern>();
            foreach (var p in patterns)
            {   var same = res.FirstOrDefault(a => a.Sheet == p.Sheet && Key(a) == Key(p));
                if (same == null) res.Add(p);
                else same.Layout.Copies = same.Qty += p.Qty;
            }
            return res;
        }
        #endregion
    }
}
