namespace Flux
{
    /// <summary>The cutting technology of a flat part: the steps that cut its drawing, made by auto-tooling
    /// (one contour cut a polyline, wire joints on the outer contours, scrap cuts in large holes), their cut
    /// sequence with its traverses, and the NC program.</summary>
    public class FlatTech : IStepCollection, INotifyPropChanged
    {
        public FlatTech(Drawing2 dwg, CutConfig config)
        {
            Dwg = dwg;
            Config = config;
            config.PWatch(OnConfigChanged);
        }

        /// <summary>Another machine, material or page: the paths (leads, directions) and the sequence are made again</summary>
        void OnConfigChanged(object sender, EProp prop)
        {
            foreach (var s in Steps)
                switch (s)
                {   case TraceCut tc: tc.Dirty(); break;
                    case ScrapCut sc: sc.Dirty(); break;
                }
            SequenceDirty();
        }

        public Drawing2 Dwg { get; }
        public CutConfig Config { get; }
        public List<CutStep> Steps { get; } = [];
        /// <summary>The steps cut: a scrap cut only while its hole keeps it (its panel's Delete drops it there)</summary>
        public IEnumerable<CutStep> AllSteps => Steps.Where(a => a is not ScrapCut sc || sc.Owner.Scrap == sc);

        /// <summary>The extent of the drawing and of the steps (leads stick out of the part)</summary>
        public Bound2 Bound
        {
            get
            {   var b = Dwg.Bound;
                foreach (var s in Steps)
                    b.Union(s.Bound);
                return b;
            }
        }

        /// <summary>The view state of the cutting agent kept with the technology</summary>
        public object AgentState { get; set; }
        public CutDisplaySettings DisplaySettings { get; } = new();
        /// <summary>On a sheet, the part's steps are cut in the part's own sequence (else the sheet orders them afresh)</summary>
        public bool RetainNativeSeq { get; set; } = true;
        /// <summary>Set when the technology changed since it was saved; setting it (after a settings edit) makes the
        /// paths and the sequence again</summary>
        public bool Modified
        {
            get => mModified;
            set
            {   mModified = value;
                if (value)
                    OnConfigChanged(this, EProp.Config);
            }
        }
        bool mModified;

        #region Steps
        public void Add(CutStep step)
        {
            Steps.Add(step);
            SequenceDirty();
        }

        public void Remove(CutStep step)
        {
            Steps.Remove(step);
            if (step is PlineCut pc && pc.Scrap != null)
                Steps.Remove(pc.Scrap);
            if (step is ScrapCut sc && sc.Owner.Scrap == sc)
                sc.Owner.Scrap = null;
            SequenceDirty();
        }

        public IEnumerable<CutStep> GetAllStepsOf(Entity2 entity) => Steps.Where(a => a.Entity == entity);

        public bool HasSteps(Entity2 entity) => Steps.Any(a => a.Entity == entity);

        public void RedoStepChain(E2Pline entity)
        {
            foreach (var s in GetAllStepsOf(entity))
                switch (s)
                {   case TraceCut tc: tc.Dirty(); break;
                    case ScrapCut sc: sc.Dirty(); break;
                }
            SequenceDirty();
        }
        #endregion

        #region Auto-tooling
        /// <summary>Tools the drawing: a contour cut for each polyline without steps (for every polyline when
        /// dropTooling), marking which closed polylines are outer contours; wire joints on the outer contours and
        /// scrap cuts in the holes larger than the scrap grid; the markings of the marking rules. A hole too narrow to
        /// pierce inside at the page's StitchCutDist from the part (half its smaller width below it) is stitch cut.</summary>
        public void DoTooling(bool dropTooling)
        {
            if (dropTooling)
                Steps.Clear();
            else
                Steps.RemoveAll(a => a.Entity != null && !Dwg.Entities.Contains(a.Entity));  // entities deleted since
            var outer = Dwg.OuterPlinesStd.ToHashSet();
            double stitch = new Sheaf(Config).GetF(SH.StitchCutDist);
            foreach (var ep in ((IStepCollection)this).ToolableEntities)
            {   ep.Pline.IsOuter = outer.Contains(ep.Pline);
                if (HasSteps(ep))
                    continue;
                var b = ep.Pline.Bound;
                TraceCut cut = ep.Pline.IsClosed && !ep.Pline.IsOuter && Math.Min(b.Width, b.Height) / 2 < stitch
                             ? new StitchCut(ep, Config) : new PlineCut(ep, Config);
                Steps.Add(cut);
                if (cut.Contour.IsOuter)
                    AddWirejoints(cut);
                else if (cut.Contour.IsClosed)
                    ((IStepCollection)this).Scrap(ep, false);
            }
            foreach (var rule in Config.Settings.MarkingRules)
                if (Dwg.Owner != null && rule.Match(Dwg.Owner.DisplayName) is { Length: > 0 } text && !Steps.Any(a => a is LaserText lt && lt.Text == text))
                    Steps.Add(rule.MakeMarking(text, Dwg.Bound, Config));
            SequenceDirty();
            Modified = true;
        }

        /// <summary>Spreads wire joints along a contour, one per WirejointSpacing of its length (none on a contour shorter
        /// than the spacing)</summary>
        public void AddWirejoints(TraceCut cut)
        {
            double spacing = new CutCAMSettings(cut).WirejointSpacing;
            IStepCollection.SpreadWirejoints(cut, spacing > 0 ? (int)Math.Floor(cut.Contour.Perimeter / spacing) : 0);
        }
        #endregion

        #region Sequence
        /// <summary>The cut sequence, computed when asked after a change (or when the steps cut are no longer those
        /// sequenced)</summary>
        public IStepCollection.CutSeqManager Sequence
        {
            get
            {   if (!IsSequenceReady || mSeq.Count != AllSteps.Count())
                    ComputeSequenceNow();
                else if (mSeqGen != Sheaf.Generation)
                    mSeq.Reroute();                                                 // the paths were made again
                mSeqGen = Sheaf.Generation;
                return mSeq;
            }
        }
        IStepCollection.CutSeqManager mSeq;
        int mSeqGen;

        public bool IsSequenceReady => mSeq != null;

        /// <summary>The steps changed: the sequence is computed again when next asked</summary>
        public void SequenceDirty()
        {
            mSeq = null;
            PFire(EProp.Sequence);
        }

        /// <summary>The paths changed: the traverses are computed again (here with the sequence)</summary>
        public void RoutingDirty() => SequenceDirty();



        public void ComputeSequenceNow()
        {
            var seq = new IStepCollection.CutSeqManager(this, null);
            seq.Compute();
            mSeq = seq;
        }

        /// <summary>Time (s) to cut the part: traverses, pierces and cuts</summary>
        public double TotalTime => Sequence.TotalTime;

        /// <summary>The time estimate of the part in milliseconds, by kind: traverses, pierces, cutting (without the
        /// pierces) and all together</summary>
        public Dictionary<EST, double> EstimateTimes()
        {
            var seq = Sequence;
            double pierce = seq.Atoms.Sum(a => a.Step.PierceCount) * (Config.Settings?.PierceTime ?? 0);
            return new() {
                [EST.Traverse] = seq.TraverseTime * 1000,
                [EST.Piercing] = pierce * 1000,
                [EST.Cutting] = (seq.CutTime - pierce) * 1000,
                [EST.AllElements] = seq.TotalTime * 1000,
            };
        }
        #endregion

        // INotifyPropChanged (Sequence when the steps or the sequence changed)
        public void PWatch(PropChangedHandler handler, [System.Runtime.CompilerServices.CallerFilePath] string file = "",
                           [System.Runtime.CompilerServices.CallerLineNumber] int line = 0) => BA.PWatch(ref mPCHandler, handler, file, line);
        public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
        public void PFire(EProp prop) => mPCHandler.Fire(this, prop);
        PropChangedHandler mPCHandler;

        #region Output
        /// <summary>The NC programs made last</summary>
        public List<ProgOutput> Outputs { get; } = [];

        /// <summary>Writes the NC program of the sequence beside the part's file (or in the temp folder when the part
        /// has none). askOverwrite, when given, is asked before an existing file is replaced. None when the machine may
        /// not have NC (licence).</summary>
        public void GenAllOutputs(Func<string, bool> askOverwrite = null)
        {
            Outputs.Clear();
            if (Config.Machine?.IsNCAllowed != true)
            {   FX.Out(EOut.Code | EOut.Err, 1074);
                return;
            }
            var part = Dwg.Owner;
            var name = part?.Info.FileName is { Length: > 0 } f ? f : Path.Combine(Path.GetTempPath(), (part?.DisplayName ?? "part") + ".fx");
            var file = Path.ChangeExtension(name, Config.Machine?.NCExtension ?? ".nc");
            var po = new ProgOutput(ProgOutput.EKind.Code, file) { Part = part };
            if (File.Exists(file) && askOverwrite != null && !askOverwrite(file))
                po.Status = ProgOutput.EStatus.Cancelled;
            else
            {   try
                {   po.Text = CutNC.Write(Sequence, part?.DisplayName ?? "");
                    File.WriteAllText(file, po.Text);
                    po.Status = ProgOutput.EStatus.Success;
                }
                catch (IOException e)
                {   po.Status = ProgOutput.EStatus.Failure;
                    po.Message = e.Message;
                }
            }
            Outputs.Add(po);
            if (ProgOutput.ReportOf(Config.Machine, file, part) is { } rep) Outputs.Add(rep);
        }
        #endregion
    }
}
