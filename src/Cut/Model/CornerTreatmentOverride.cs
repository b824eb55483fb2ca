namespace Flux
{
    /// <summary>The treatment of one corner of a contour cut as the user set it (instead of the automatic one)</summary>
    public class CornerTreatmentOverride
    {
        /// <summary>Starts from the corner's present treatment; the radius and dwell time missing there come from the
        /// settings</summary>
        public CornerTreatmentOverride(CornerData cd, LaserCAMSettings settings)
        {
            Node = cd.Node;
            Treatment = cd.Treatment;
            bool dwell = CornerData.IsDwell(cd.Treatment);
            Radius = dwell ? (float)settings.CornerRoundingRadius.Min : cd.Param;
            DwellTime = dwell ? cd.Param : settings.GetF(SH.CornerDwellTime);
        }

        public int Node { get; }
        public ECornerTreatment Treatment { get; set; }
        public float Radius { get; set; }
        public float DwellTime { get; set; }

        /// <summary>The corner as this override treats it</summary>
        public CornerData ToCornerData() => new(Node, Treatment, CornerData.IsDwell(Treatment) ? DwellTime : Radius);
    }
}
