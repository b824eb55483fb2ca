namespace Flux
{
    /// <summary>A sharp corner (node) of a contour cut and how the head treats it: the treatment and its parameter
    /// (the rounding radius, or the dwell time for the duty-cycle treatments).</summary>
    public class CornerData
    {
        public CornerData(int node, ECornerTreatment treatment, float param)
        {
            Node = node;
            Treatment = treatment;
            Param = param;
        }

        /// <summary>The node of the contour</summary>
        public int Node { get; }
        public ECornerTreatment Treatment { get; set; }
        /// <summary>Radius (mm) or, for DutyCycle and TightRadiusDutyCycle, dwell time (s)</summary>
        public float Param { get; set; }
        /// <summary>The rounding radius of the corner</summary>
        public float Radius => Param;

        /// <summary>Do the treatment's parameter hold a dwell time (else a radius)?</summary>
        public static bool IsDwell(ECornerTreatment t) => t is ECornerTreatment.DutyCycle or ECornerTreatment.TightRadiusDutyCycle;

        /// <summary>The rounding of the corner at node: the radius of the arc that leaves the sharp corner by tol at most,
        /// within the radius range and the half lengths of the two segments. Null when the node is no corner: an end of
        /// an open contour, a turn below minAngle (radians), or a curved neighbour.</summary>
        public static CornerData GetCornerRounding(Pline pl, int node, DRange radius, float tol, float minAngle)
        {
            int n = pl.Count;
            if (n == 0 || (!pl.IsClosed && (node <= 0 || node >= n)))
                return null;
            node = ((node % n) + n) % n;
            double turn = Math.Abs(pl.GetTurnAngle(node));
            if (turn < minAngle || turn < 1e-6)
                return null;
            var sIn = pl[(node - 1 + n) % n];
            var sOut = pl[node];
            if (sIn.IsCurved || sOut.IsCurved)
                return null;
            double half = (Math.PI - turn) / 2;                 // half the inner angle of the corner
            double sin = Math.Sin(half);
            double r = sin >= 1 - 1e-9 ? radius.Max : tol * sin / (1 - sin);   // vertex to arc distance r/sin - r = tol
            r = Math.Clamp(r, radius.Min, Math.Max(radius.Min, radius.Max));
            double tan = Math.Tan(half);
            double room = Math.Min(sIn.Length, sOut.Length) / 2;   // tangent length r/tan(half) must fit
            if (tan > 1e-9 && r / tan > room)
                r = room * tan;
            return new CornerData(node, ECornerTreatment.Standard, (float)r);
        }
    }
}
