/*
 * Exposes a step's lead-in, lead-out, pierce, corner and scrap-grid values as typed properties
 * over the Sheaf base. Each getter reads a value by its SH key through GetF, GetB or Get, and each
 * setter stores it through Set under the same key. The attributes mark each value's unit and
 * range, and the class holds no state of its own.
 */
namespace Flux
{
    /// <summary>The laser settings of a step (inherited from its cut configuration, laser page and machine):
    /// lead-in, lead-out, pierce and corners.</summary>
    public class LaserCAMSettings : Sheaf
    {
        public LaserCAMSettings(ISheafSite site) : base(site) { }

        [GroupNom(16), Length, Range(0, 100, 0.1)]
        public float AppLength { get => GetF(SH.AppLength); set => Set(SH.AppLength, value); }

        [Length, Range(0, 25, 0.1)]
        public float AppRadius { get => GetF(SH.AppRadius); set => Set(SH.AppRadius, value); }

        [Degree, Range(-90, 90, 1)]
        public float AppAngle { get => GetF(SH.AppAngle); set => Set(SH.AppAngle, value); }

        public bool EscapeOn { get => GetB(SH.EscapeOn); set => Set(SH.EscapeOn, value); }

        [Length, Range(0, 100, 0.1)]
        public float EscLength { get => GetF(SH.EscLength); set => Set(SH.EscLength, value); }

        [Length, Range(0, 25, 0.1)]
        public float EscRadius { get => GetF(SH.EscRadius); set => Set(SH.EscRadius, value); }

        [Degree, Range(-90, 90, 1)]
        public float EscAngle { get => GetF(SH.EscAngle); set => Set(SH.EscAngle, value); }

        [GroupNom(18)]
        public EPierce Pierce { get => Get<EPierce>(SH.Pierce); set => Set(SH.Pierce, value); }

        public bool UsePieStrategy { get => GetB(SH.UsePieStrategy); set => Set(SH.UsePieStrategy, value); }

        [Time, Range(0, 10, 0.1)]
        public float PieWaitTime { get => GetF(SH.PieWaitTime); set => Set(SH.PieWaitTime, value); }

        /// <summary>Cut open contours back to their start</summary>
        public bool BackCutOpenPlines { get => GetB(SH.BackCutOpenPlines); set => Set(SH.BackCutOpenPlines, value); }

        [GroupNom(6054), Degree, Range(0, 180, 1)]
        public float NoCornerProcAngle { get => GetF(SH.NoCornerProcAngle); set => Set(SH.NoCornerProcAngle, value); }

        public DRange CornerRoundingRadius { get => Get<DRange>(SH.CornerRoundingRadius); set => Set(SH.CornerRoundingRadius, value); }

        /// <summary>
        /// Uses the same key as SkeletonSettings.ScrapGridSize, so IStepCollection.Scrap and
        /// ScrapCut read this value. Scrap adds no scrap cuts unless forced when the value is 0 or
        /// less, or when the hole is no larger than the grid. ScrapCut.MakePaths falls back to 100
        /// when the value is 0 or less. For example, a grid of 250 on a hole 600 high gives
        /// floor(600/250) = 2 lines across.
        /// </summary>
        [Length, Range(10, 2000, 10)]
        public float ScrapGridSize { get => GetF(SH.ScrapGridSize); set => Set(SH.ScrapGridSize, value); }

        /// <summary>
        /// MakePaths shortens each scrap line by this length at both ends, and drops a crossing no
        /// longer than twice this length. With a value of 5, a crossing 30 long gives a cut 20
        /// long.
        /// </summary>
        [Length, Range(0, 999, 0.5)]
        public float ScrapGridAppLength { get => GetF(SH.ScrapGridAppLength); set => Set(SH.ScrapGridAppLength, value); }

        [Length, Range(0, 5, 0.01)]
        public float CornerRoundingTolerance { get => GetF(SH.CornerRoundingTolerance); set => Set(SH.CornerRoundingTolerance, value); }
    }
}
