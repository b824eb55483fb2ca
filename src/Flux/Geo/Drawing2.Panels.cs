namespace Flux
{
    public partial class Drawing2
    {
        /// <summary>Makes segment nSeg of a polyline a bend line (see <see cref="ToBendLine(E2Pline, Segment)"/>).</summary>
        public E2Bendline ToBendLine(E2Pline ep, int nSeg) => ToBendLine(ep, ep.Pline[nSeg]);
    }
}
