namespace Flux
{
    /// <summary>The chamfer of a bevel contour cut: at the top and at the bottom of the sheet, the angle (radians, from
    /// the vertical) and the depth as a fraction of the thickness</summary>
    public class BevelData
    {
        public float AngleTop { get; set; }
        public float AngleBottom { get; set; }
        public float HTop { get; set; }
        public float HBottom { get; set; }
        /// <summary>Cut the rest of the thickness vertically</summary>
        public bool ForceVerticalCut { get; set; }
        /// <summary>Put the beam offset on the other side of the contour</summary>
        public bool FlipBeamOffset { get; set; }

        /// <summary>Does it chamfer at all?</summary>
        public bool IsBevel => (HTop > 0 && AngleTop != 0) || (HBottom > 0 && AngleBottom != 0);

        /// <summary>The one chamfer angle of a single-sided bevel: the top angle, or minus the bottom angle</summary>
        public float SignedAngle => HTop > 0 && AngleTop != 0 ? AngleTop : -AngleBottom;

        /// <summary>Is it cut straight (no chamfer)?</summary>
        public bool IsStraightCut => !IsBevel;

        /// <summary>Does it chamfer on one side only (top or bottom)?</summary>
        public bool HasOnlyOneChamfer => (HTop > 0 && AngleTop != 0) != (HBottom > 0 && AngleBottom != 0);

        /// <summary>The angle of the one chamfer (SignedAngle)</summary>
        public float OneBevelAngle => SignedAngle;

        /// <summary>The beam offset of an open contour: half the kerf, on the other side when FlipBeamOffset</summary>
        public double GetBeamOffsetForOpenContour(double kerfWidth) => (FlipBeamOffset ? -0.5 : 0.5) * kerfWidth;

        public BevelData Clone() => (BevelData)MemberwiseClone();
    }
}
