namespace Flux
{
    /// <summary>The settings of the cuts that break the sheet skeleton: scrap grid and slices.</summary>
    public class SkeletonSettings : Sheaf
    {
        public SkeletonSettings(ISheafSite site) : base(site) { }

        [Length, Range(10, 2000, 10)]
        public float ScrapGridSize { get => GetF(SH.ScrapGridSize); set => Set(SH.ScrapGridSize, value); }

        [Length, Range(0, 999, 0.5)]
        public float ScrapGridAppLength { get => GetF(SH.ScrapGridAppLength); set => Set(SH.ScrapGridAppLength, value); }

        [Length, Range(1, 999, 1)]
        public float SliceMeasureDist { get => GetF(SH.SliceMeasureDist); set => Set(SH.SliceMeasureDist, value); }

        [Length, Range(1, 999, 1)]
        public float SliceOvertravel { get => GetF(SH.SliceOvertravel); set => Set(SH.SliceOvertravel, value); }

        /// <summary>Uncut gap left where a slice meets the sheet edge</summary>
        [Length, Range(0, 50, 0.1)]
        public float SliceJointGapSheet { get => GetF(SH.SliceJointGapSheet); set => Set(SH.SliceJointGapSheet, value); }

        /// <summary>Uncut gap left where a slice meets a part</summary>
        [Length, Range(0, 50, 0.1)]
        public float SliceJointGapPart { get => GetF(SH.SliceJointGapPart); set => Set(SH.SliceJointGapPart, value); }

        /// <summary>How far from a part a slice that starts there is pierced</summary>
        [Length, Range(0, 50, 0.1)]
        public float SlicePierceDistFromPart { get => GetF(SH.SlicePierceDistFromPart); set => Set(SH.SlicePierceDistFromPart, value); }
    }
}
