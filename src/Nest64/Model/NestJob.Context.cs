using System.Collections.Immutable;

namespace Flux
{
    public partial class NestJob
    {
        /// <summary>A job for a layout's sheet (its configuration and sheet size). asContext: the job only holds the
        /// parts a layout may take (the demand of its context), loaded later by LoadParts, and counts those placed on
        /// the layout as nested. xactDemand: no more than a part's maximum may be inserted.</summary>
        public NestJob(Layout lay, bool asContext, bool xactDemand, string name) : this(lay.Config)
        {
            IsContext = asContext;
            XactDemand = xactDemand;
            Name = name ?? lay.Name;
            mContextLayout = lay;
            var sheet = new NestSheet { Size = lay.SheetSize, Margin = lay.SheetMargin, Grain = lay.SheetGrain, Qty = lay.Copies };
            sheet.SheetContours.AddRange(lay.SheetContours);
            Sheets.Add(sheet);
        }

        /// <summary>Is the job the parts' context of a layout (not a document)?</summary>
        public bool IsContext { get; }
        /// <summary>Are the parts wanted in no more than their maximum?</summary>
        public bool XactDemand { get; }
        readonly Layout mContextLayout;

        /// <summary>Reads the parts not loaded yet (tooled if doTooling); in a context job the parts already on the
        /// layout count as nested</summary>
        public void LoadParts(bool doTooling)
        {
            foreach (var p in Parts)
                p.Load(doTooling);
            if (mContextLayout == null)
                return;
            foreach (var p in Parts)
                p.Quantity.Nested = mContextLayout.Children.SelectMany(c => c.Singles).Sum(c => string.Equals(c.OriginalTech.Dwg?.Owner?.Info.FileName, p.Filename, StringComparison.OrdinalIgnoreCase) ? c.PartCount : 0);
        }

        /// <summary>Writes each pattern's layout as a DXF (the sheet on layer "Sheet", the parts on their layers):
        /// path itself for one pattern, else path-1.dxf, path-2.dxf...</summary>
        public void ExportNestedDXFs(string path)
        {
            var stem = Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path));
            for (int i = 0; i < Patterns.Count; i++)
            {   var file = Patterns.Count == 1 ? Path.ChangeExtension(path, ".dxf") : $"{stem}-{i + 1}.dxf";
                using var w = new StreamWriter(file);
                new DXFWriter(w, EUnit.Millimeter).Write(Patterns[i].Layout.GetExportPlines(), []);
            }
        }

        /// <summary>Searches for a nesting on one kind of sheet that takes fewer sheets than the plain one: nests the
        /// parts again and again, those of the same priority in a new random order each time, and keeps the best
        /// (fewest parts left out, then fewest sheets, the last one counted by the share of its length used). The
        /// job is changed only by ApplyResult.</summary>
        public sealed class AutoRewinder : IDisposable
        {
            public enum EState { Idle, Rewinding, Done }

            /// <summary>Trials made when not searching until stopped; after LateStage trials the search is late</summary>
            public const int MaxTrials = 64, LateStage = 16;

            public AutoRewinder(NestJob job, NestSheet sheet)
            {
                mJob = job;
                mSheet = sheet;
            }

            public EState State { get; private set; }
            /// <summary>The best patterns found (default until one is)</summary>
            public ImmutableArray<NestPattern> BestSolution { get; private set; }
            /// <summary>The sheets the best solution takes (NaN until one is found)</summary>
            public double SheetUsage { get; private set; } = double.NaN;
            public bool IsInLateStageComputing => mTrials >= LateStage;

            /// <summary>Searches (on the calling thread) until Stop, or MaxTrials trials unless untilStopped</summary>
            public void Start(bool untilStopped)
            {
                State = EState.Rewinding;
                mStop = false;
                var saved = mJob.Parts.ToDictionary(a => a, a => a.Quantity.Nested);
                PrecomputeNestData(mJob.Parts.Where(a => a.State == ENestPartState.Invalid));
                var good = mJob.GoodParts.OrderBy(a => a.Priority).ThenByDescending(a => a.Part.Dwg.Bound.Area).ToList();
                var rand = new Random(1);
                int bestMissing = int.MaxValue;
                for (mTrials = 0; !mStop && (untilStopped || mTrials < MaxTrials); mTrials++)
                {   var order = mTrials == 0 ? good : good.OrderBy(a => a.Priority).ThenBy(_ => rand.Next()).ToList();
                    foreach (var p in mJob.Parts) p.Quantity.Nested = 0;
                    var patterns = new List<NestPattern>();
                    mJob.Nest(order, [mSheet], patterns, () => mStop);
                    if (mStop || patterns.Count == 0)
                        continue;
                    int missing = order.Sum(a => a.Quantity.Required);
                    double usage = Usage(patterns);
                    if (missing < bestMissing || missing == bestMissing && usage < SheetUsage - 1e-9)
                    {   bestMissing = missing;
                        SheetUsage = usage;
                        BestSolution = [.. Group(patterns)];
                    }
                }
                foreach (var (p, n) in saved) p.Quantity.Nested = n;
                State = EState.Done;
            }

            /// <summary>Sheets taken: all of them, less the part of the last one's length not used</summary>
            static double Usage(List<NestPattern> patterns) => patterns.Sum(a => a.Qty) - (1 - patterns[^1].LengthUtilization);

            public void Stop() => mStop = true;

            /// <summary>Makes the best solution the job's patterns (added is told of each)</summary>
            public void ApplyResult(Action<NestPattern> added)
            {
                if (BestSolution.IsDefaultOrEmpty)
                    return;
                mJob.Patterns.Clear();
                foreach (var p in BestSolution)
                {   mJob.Patterns.Add(p);
                    added?.Invoke(p);
                }
                mJob.CountNested();
                mJob.Modified = true;
            }

            public void Dispose() => Stop();

            readonly NestJob mJob;
            readonly NestSheet mSheet;
            volatile bool mStop;
            int mTrials;
        }
    }
}
