namespace Flux
{
    /// <summary>A step of a placed technology as cut on the sheet: the step's paths moved by the placement</summary>
    public class PlacedStep : CutStep
    {
        public PlacedStep(CutStep step, FlatArranger.Placement pcmt) : base(step.Entity, step.Config)
        {
            Step = step;
            Pcmt = pcmt;
        }

        public CutStep Step { get; }
        public FlatArranger.Placement Pcmt { get; }

        public override IReadOnlyList<Pline> Toolpaths => Step.Toolpaths.Select(a => a.Xformed(Pcmt.Xfm)).ToList();
        public override double CutTime => Step.CutTime;
        public override CutStep Clone() => new PlacedStep(Step.Clone(), Pcmt);
        public override string SHName => Step.SHName;
    }
}
