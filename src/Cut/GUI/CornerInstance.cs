namespace Flux
{
    /// <summary>A corner (node) of a contour cut as the user picked it, with the technology and, on a sheet, the
    /// placement of the part</summary>
    public class CornerInstance
    {
        public CornerInstance(CornerData cd, PlineCut cut, IStepCollection tech)
        {
            CD = cd;
            Cut = cut;
            Tech = tech;
        }

        /// <summary>The picked node, treated as the cut treats it (plainly if the node is no sharp corner)</summary>
        public CornerInstance(PlineCut cut, int node, IStepCollection tech, FlatArranger.Placement pcmt)
            : this(cut.GetCorner(node) ?? new CornerData(node, ECornerTreatment.Standard, 0), cut, tech) => TechPcmt = pcmt;

        /// <summary>The corner and its treatment</summary>
        public CornerData CD { get; private set; }
        public PlineCut Cut { get; }
        public IStepCollection Tech { get; }
        public FlatArranger.Placement TechPcmt { get; init; }
        public int Node => CD.Node;

        /// <summary>Where the corner is (coordinates of the technology)</summary>
        public Point2 Pt => Cut.Contour.GetNode(Node);

        /// <summary>Reads the corner's treatment again (after its override was removed or changed)</summary>
        public void Refresh() => CD = Cut.GetCorner(Node) ?? new CornerData(Node, ECornerTreatment.Standard, 0);

        public override bool Equals(object obj) => obj is CornerInstance o && o.Cut == Cut && o.Node == Node && o.Tech == Tech && o.TechPcmt == TechPcmt;
        public override int GetHashCode() => HashCode.Combine(Cut, Node, Tech, TechPcmt);
    }
}
