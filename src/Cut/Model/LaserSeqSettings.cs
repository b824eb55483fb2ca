namespace Flux
{
    /// <summary>The settings of the cut sequence and routing (inherited from the machine).</summary>
    public class LaserSeqSettings : Sheaf
    {
        public LaserSeqSettings(ISheafSite site) : base(site) { }

        /// <summary>The order of the laser processes (pierce all first, mark first...)</summary>
        public ELaserProcessSeq LaserProcessSeq { get => Get<ELaserProcessSeq>(SH.LaserProcessSeq); set => Set(SH.LaserProcessSeq, value); }

        /// <summary>Traverses go around the holes already cut instead of crossing them</summary>
        public bool RouteAroundHoles { get => GetB(SH.RouteAroundHoles); set => Set(SH.RouteAroundHoles, value); }

        [Length, Range(0, 100, 0.5)]
        public float HoleRouteClearance { get => GetF(SH.HoleRouteClearance); set => Set(SH.HoleRouteClearance, value); }

        /// <summary>What the machine does after the contours (the first rule that fits a contour applies)</summary>
        public FinishRule[] FinishRules { get => Get<FinishRule[]>(SH.FinishRules) ?? []; set => Set(SH.FinishRules, value); }

        /// <summary>Height of the head over the sheet while traversing</summary>
        [Length, Range(0, 200, 0.5)]
        public float OvershootHeight { get => GetF(SH.OvershootHeight); set => Set(SH.OvershootHeight, value); }
    }
}
