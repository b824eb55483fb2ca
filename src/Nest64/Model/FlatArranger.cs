using System.Runtime.CompilerServices;

namespace Flux
{
    /// <summary>Cutting technologies placed on a plane (a nested sheet, or a group of parts): the placements, their
    /// collisions, and the cut sequence of all of them (each placement's own order, the placements nearest-neighbour
    /// from the home point).</summary>
    public partial class FlatArranger : IStepCollection, INotifyPropChanged
    {
        public FlatArranger(CutConfig config)
        {
            Config = config;
            Dwg = new Drawing2();
            Children.Changed += (_, e) =>
            {   if (e.Action == AListAction.Add) Children[e.Index].Owner = this;
                SequenceDirty();
                if (!IgnoreChanges) PFire(EProp.Components);
            };
        }

        public CutConfig Config { get; set; }
        /// <summary>The arranger's own drawing (sheet contours, remnant lines) cut by its own steps</summary>
        public Drawing2 Dwg { get; set; }
        public AList<Placement> Children { get; } = new();
        /// <summary>The placements of single parts (not of groups)</summary>
        public IEnumerable<Placement> PartPlacements => Children.Where(a => a.IsPartPlacement);
        public int PartCount => Children.Sum(a => a.PartCount);
        public CutDisplaySettings DisplaySettings { get; } = new();
        /// <summary>Set while many placements change at once: collisions and sequence are left until it is cleared</summary>
        public bool IgnoreChanges { get; set; }
        /// <summary>The tooling edited on several placements at once, or null</summary>
        public EditTooling EditToolingMode { get; set; }

        /// <summary>The extent of all placements (with tooling)</summary>
        public Bound2 Bound => new(Children.Select(a => a.GetBound()));

        #region Collisions
        /// <summary>Marks each placement that overlaps another (outlines grown by half the part gap each)</summary>
        public void RecomputeCollisions()
        {
            var outs = Children.Select(a => a.HalfGapOutline.Xform(a.Xfm)).ToList();
            var bounds = outs.Select(a => a.ExactBound).ToList();
            foreach (var c in Children)
                c.IsColliding = false;
            for (int i = 0; i < outs.Count; i++)
                for (int j = i + 1; j < outs.Count; j++)
                    if (bounds[i].Intersects(bounds[j]) && outs[i].Overlaps(outs[j]))
                        Children[i].IsColliding = Children[j].IsColliding = true;
        }
        #endregion

        #region Steps
        public List<CutStep> Steps { get; } = [];
        /// <summary>The arranger's own steps (the placements' steps are in the sequence)</summary>
        public IEnumerable<CutStep> AllSteps => Steps;
        /// <summary>The arranger's own polylines that can be cut</summary>
        public IEnumerable<E2Pline> ToolableEntities => Dwg.E2PlinesStd.Where(a => a.Pline.Count > 0);

        public void Add(CutStep step) { Steps.Add(step); SequenceDirty(); }
        public void Remove(CutStep step) { Steps.Remove(step); SequenceDirty(); }
        public void RedoStepChain(E2Pline entity) => SequenceDirty();
        #endregion

        #region Sequence
        public IStepCollection.CutSeqManager Sequence
        {
            get
            {   if (mSeq == null)
                    ComputeSequenceNow();
                return mSeq;
            }
        }
        IStepCollection.CutSeqManager mSeq;

        public bool IsSequenceReady => mSeq != null;
        public void SequenceDirty() => mSeq = null;
        public void RoutingDirty() => mSeq = null;

        /// <summary>The arranger's own steps first, then the placements from the nearest to where the head is (one
        /// lying within another's extent before it), each in its own technology's order (ordered afresh from where the
        /// head is when the part does not retain its sequence) with its steps moved to the placement</summary>
        public void ComputeSequenceNow()
        {
            var seq = new IStepCollection.CutSeqManager(this, null);
            var own = new IStepCollection.CutSeqManager(this, null);
            own.Compute();
            var at = seq.Home;
            void Append(CutStep step)
            {   seq.Atoms.Add(new CutAtom(step) { Index = seq.Atoms.Count, TraverseFrom = at, Previous = seq.Atoms.LastOrDefault() });
                at = step.EndPt.IsNil ? at : step.EndPt;
            }
            foreach (var a in own.Atoms)
                Append(a.Step);
            var left = Children.ToList();
            var bounds = left.ToDictionary(p => p, p => p.GetNestBound());
            while (left.Count > 0)
            {   var near = left.OrderBy(p => p.GetBound().Midpoint.DistTo(at)).ToList();
                var next = near.FirstOrDefault(p => !left.Any(q => q != p && bounds[p].Contains(bounds[q]))) ?? near[0];   // what lies in its holes first
                left.Remove(next);
                var order = next.Tech.Sequence;
                if (next.Tech is FlatTech { RetainNativeSeq: false })
                {   order = new IStepCollection.CutSeqManager(next.Tech, null) { Home = at * next.InvXfm };
                    order.Compute();
                }
                foreach (var a in order.Atoms)
                    Append(new PlacedStep(a.Step, next));
            }
            if (seq.Atoms.Count > 0)
                seq.Atoms[^1].IsFinal = true;
            seq.ApplyFinishRules();
            mSeq = seq;
        }
        #endregion

        // INotifyPropChanged
        public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
            => BA.PWatch(ref mPCHandler, handler, file, line);
        public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
        public void PFire(EProp prop) => mPCHandler.Fire(this, prop);
        PropChangedHandler mPCHandler;
    }
}
