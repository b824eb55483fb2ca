namespace Flux
{
    /// <summary>A corner (node) of a contour cut as the user picked it, with the technology and, on a sheet, the
    /// placement of the part</summary>
    public record CornerInstance(PlineCut Cut, int Node, IStepCollection Tech, FlatArranger.Placement TechPcmt)
    {
        /// <summary>Where the corner is (coordinates of the technology)</summary>
        public Point2 Pt => Cut.Contour.GetNode(Node);
    }
}
