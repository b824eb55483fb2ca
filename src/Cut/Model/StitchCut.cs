namespace Flux
{
    /// <summary>A contour cut in separate stitches: each segment of the trace is pierced and cut on its own (for thick
    /// plate where a long continuous cut would overheat).</summary>
    public class StitchCut : TraceCut
    {
        /// <summary>The stitches start at a node (the contour's first), so none is split by the start</summary>
        public StitchCut(E2Pline entity, CutConfig config) : base(entity, config) => FixedApproachLie = 0;

        public override Pline Contour => EntityPline.Pline;

        public override IReadOnlyList<Pline> Toolpaths => Trace.Segs.Select(a => a.ToPline()).ToList();

        /// <summary>The stitches (the pieces cut one by one)</summary>
        public IReadOnlyList<Pline> Contours => Toolpaths;
        public int ContourCount => Contours.Count;

        public override CutStep Clone() => new StitchCut(EntityPline, Config) { FixedApproachLie = FixedApproachLie, Reversed = Reversed };
    }
}
