namespace Flux
{
    public partial interface IStepCollection
    {
        /// <summary>A polyline of the technology's drawing (it converts to its Pline)</summary>
        public record PlineItem(Pline Pline)
        {
            public static implicit operator Pline(PlineItem a) => a.Pline;
        }

        /// <summary>The polylines of the technology's drawing (of its geometry layers)</summary>
        IEnumerable<PlineItem> Plines => Dwg?.E2PlinesStd.Select(a => new PlineItem(a.Pline)) ?? [];
    }

    public static class CutStepSnapExtensions
    {
        /// <summary>Does the pline cross the rectangle or lie in it (a node inside, or a side of the rectangle cut)?</summary>
        public static bool Crossing(this Pline pl, Bound2 b)
        {
            if (!pl.Bound.Intersects(b))
                return false;
            if (pl.Nodes.Any(b.Contains))
                return true;
            for (int i = 0; i < 4; i++)
                if (pl.GetIntersections(b.GetCorner(i), b.GetCorner(i + 1), false).Count > 0)
                    return true;
            return false;
        }

        /// <summary>The plines a measurement snaps to on a step besides the drawing: the step's tool paths (leads
        /// included)</summary>
        public static IEnumerable<Pline> GetSpSnapPlines(this CutStep step) => step.Toolpaths;
    }
}
