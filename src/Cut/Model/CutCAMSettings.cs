namespace Flux
{
    /// <summary>The cutting settings of a machine, a cut configuration or a step (each inherits from the one above):
    /// wire joints, sheet, speeds and NC output.</summary>
    public class CutCAMSettings : Sheaf
    {
        public CutCAMSettings(ISheafSite site) : base(site) { }

        /// <summary>Leads, pierce and corners (tree path ".Cut.Laser")</summary>
        public LaserCAMSettings Laser => new(Site);

        /// <summary>Sequence and routing (".Cut.Sequence")</summary>
        public LaserSeqSettings Sequence => new(Site);

        /// <summary>Scrap grid and slices (".Cut.Skeleton")</summary>
        public SkeletonSettings Skeleton => new(Site);

        [GroupNom(11), Length, Range(0.1, 10, 0.1)]
        public float WirejointWidth { get => GetF(SH.WirejointWidth); set => Set(SH.WirejointWidth, value); }

        [Length, Range(10, 2000, 10)]
        public float WirejointSpacing { get => GetF(SH.WirejointSpacing); set => Set(SH.WirejointSpacing, value); }

        public EMicrojointType MicrojointType { get => Get<EMicrojointType>(SH.MicrojointType); set => Set(SH.MicrojointType, value); }

        [Range(0, 1, 0.05)]
        public int NanoJointStability { get => Get<int>(SH.NanoJointStability); set => Set(SH.NanoJointStability, value); }

        /// <summary>The kind of wire joint used: the set one, or for Auto nano joints where the page cuts with
        /// nitrogen or air (no oxide bridge), normal joints otherwise</summary>
        public EMicrojointType EffectiveMicrojointType(LaserDBPage page)
            => MicrojointType != EMicrojointType.Auto ? MicrojointType
             : page != null && page.GasType != EGasTypes.O2 ? EMicrojointType.Nano : EMicrojointType.Normal;

        /// <summary>Is the sheet sheared to the part's outline (the outer contour is not cut)?</summary>
        public bool ShearedSheet { get => GetB(SH.ShearedSheet); set => Set(SH.ShearedSheet, value); }

        [Length, Range(100, 200000, 100)]
        public float RapidFeed { get => Positive(GetF(SH.RapidFeed), 20000); set => Set(SH.RapidFeed, value); }

        [Length, Range(10, 100000, 10)]
        public float CutFeed { get => Positive(GetF(SH.CutFeed), 3000); set => Set(SH.CutFeed, value); }

        [Time, Range(0, 60, 0.1)]
        public float PierceTime { get => Positive(GetF(SH.PierceTime), 0.5f); set => Set(SH.PierceTime, value); }

        public string NCExtension { get => GetS(SH.NCExtension); set => Set(SH.NCExtension, value); }

        /// <summary>The report template a part's outputs include a report of (none when blank)</summary>
        public string CutRepTemplate { get => GetS(SH.CutRepTemplate); set => Set(SH.CutRepTemplate, value); }

        /// <summary>The NC control of the machine (its name, as the post-processor knows it)</summary>
        public string ControlType { get => GetS(SH.ControlType); set => Set(SH.ControlType, value); }

        /// <summary>The size of the machine's table (the largest sheet it cuts)</summary>
        [Length, Range(0, 20000, 10)]
        public float TableLength { get => GetF(SH.TableLength); set => Set(SH.TableLength, value); }

        [Length, Range(0, 20000, 10)]
        public float TableWidth { get => GetF(SH.TableWidth); set => Set(SH.TableWidth, value); }

        /// <summary>The texts the laser marks on each part, made from the part's name</summary>
        public TextMarkRule[] MarkingRules { get => Get<TextMarkRule[]>(SH.MarkingRules) ?? []; set => Set(SH.MarkingRules, value); }

        static float Positive(float v, float def) => v > 0 ? v : def;
    }
}
