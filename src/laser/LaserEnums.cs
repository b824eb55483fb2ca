namespace Flux
{
    /// <summary>Options of a laser database page (how its material is processed).</summary>
    [Flags]
    public enum ELaserProcessOptions
    {
        None                    = 0,
        Alu_Machining           = 1,
        UntPierc                = 2,
        HDLasing                = 4,
        HDLoEnd                 = 8,
        CutBevel                = 16,
        Chamfering              = 32,
        NotNormingDisplacement  = 64,
    }

    /// <summary>The process type of a laser database page.</summary>
    public enum ELaserProcessTypes { Snglofft, Twinofft, SnglofftG23, SnglG23, NoSnglGap, Vaporize }

    /// <summary>The assist gas of a laser database page.</summary>
    public enum EGasTypes { O2, N2, Air }

    /// <summary>What a laser condition is used for.</summary>
    public enum ELaserConditionKind { Cut, Pierce }

    /// <summary>The kinds of laser work a condition is chosen for</summary>
    public enum ECut { CONTOUR, PIERCE }

    /// <summary>The piercing methods of a laser head.</summary>
    public enum EPierce { POINT, Normal, Pulse, Carbon }

    /// <summary>The shape of a lead-in (approach) or lead-out.</summary>
    public enum EAppType { Straight, Arc, Tangent }

    /// <summary>How the cutting direction (CW or CCW) of a contour is chosen.</summary>
    public enum EChooseCCBy { Settings, PierceOrient }

    /// <summary>The order in which the laser processes of a page run.</summary>
    public enum ELaserProcessSeq { CutOnly, MarkThenCut, PierceAllThenCut }

    public static class ELaserProcessSeqExtensions
    {
        /// <summary>Are all the pierces made before the cuts?</summary>
        public static bool HasPrePierce(this ELaserProcessSeq seq) => seq == ELaserProcessSeq.PierceAllThenCut;
    }

    /// <summary>The order of cutting common-line (twin-line) groups.</summary>
    public enum ECLCSequence { Auto, LinesFirst, ContoursFirst }

    /// <summary>The detour the head takes at a sharp corner.</summary>
    public enum ECornerDetours { None, Rounding, Looping }

    /// <summary>How a corner of a contour cut is treated.</summary>
    public enum ECornerTreatment
    {
        Standard, DutyCycle, OvershootDwell, OvershootNoCorrection,
        TightRadiusDutyCycle, TightRadiusOvershootDwell, TightRadiusOvershootNoCorrection, BevelStandard,
    }

    /// <summary>How a corner of a bevel cut is treated.</summary>
    public enum EBevelCornerTreatment { Standard, Dwell, Overshoot, TightRadiusDwell, TightRadiusOvershoot }
}
