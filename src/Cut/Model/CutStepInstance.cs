namespace Flux
{
    /// <summary>A step as it is selected: the step, the technology it belongs to and, in a nested sheet, the placement
    /// of the part (null in the part's own cutting view).</summary>
    public class CutStepInstance
    {
        public CutStepInstance(CutStep step, IStepCollection tech, FlatArranger.Placement pcmt)
        {
            Step = step;
            Tech = tech;
            TechPcmt = pcmt;
        }

        public CutStep Step { get; }
        public IStepCollection Tech { get; }
        public FlatArranger.Placement TechPcmt { get; }
        /// <summary>Selecting the instance selects its step (drawn highlighted, its corners pickable)</summary>
        public bool IsSelected { get => Step.IsSelected; set => Step.IsSelected = value; }

        public override bool Equals(object obj) => obj is CutStepInstance o && o.Step == Step && o.Tech == Tech && o.TechPcmt == TechPcmt;
        public override int GetHashCode() => HashCode.Combine(Step, Tech, TechPcmt);
    }
}
