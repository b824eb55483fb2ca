namespace Flux
{
    /// <summary>The layout settings of a cut configuration: the default sheet and the nesting</summary>
    public class LayoutCAMSettings : Sheaf
    {
        public LayoutCAMSettings(ISheafSite site) : base(site) { }

        [Nom(6015)]
        public SheetCAMSettings Sheet => new(Site);

        public NestCAMSettings Nest => new(Site);
    }

    /// <summary>The sheet new layouts and job sheets start with</summary>
    public class SheetCAMSettings : Sheaf
    {
        public SheetCAMSettings(ISheafSite site) : base(site) { }

        /// <summary>Size of the sheet (3000 x 1500 when not set)</summary>
        [Length, Range(100.0, 6000.0, 50.0)]
        public Size2 SheetSize
        {
            get { var s = Get<Size2>(SH.SheetSize); return s.X > 0 && s.Y > 0 ? s : new Size2(3000, 1500); }
            set => Set(SH.SheetSize, value);
        }

        [Length, Range(0.0, 200.0, 1.0)]
        public Margin2 SheetMargin { get => Get<Margin2>(SH.SheetMargin); set => Set(SH.SheetMargin, value); }

        public EGrain SheetGrain { get => Get<EGrain>(SH.SheetGrain); set => Set(SH.SheetGrain, value); }
    }

    /// <summary>How parts are nested: the gap between parts and the corner the nesting starts from</summary>
    public class NestCAMSettings : Sheaf
    {
        public NestCAMSettings(ISheafSite site) : base(site) { }

        [Length, Range(0.0, 100.0, 0.5)]
        public float PartGap { get => GetF(SH.PartGap); set => Set(SH.PartGap, value); }

        public ECorner NestStartCorner { get => Get<ECorner>(SH.NestStartCorner); set => Set(SH.NestStartCorner, value); }

        /// <summary>Spread the parts of the last layout over the sheet's length (see Layout.SpreadOut)</summary>
        public bool SpreadOutLastLayout { get => GetB(SH.SpreadOutLastLayout); set => Set(SH.SpreadOutLastLayout, value); }

        /// <summary>Lay long parts along the sheet's length, across the table's slats (see Nester.AcrossSlats)</summary>
        public bool LongPartsAcrossSlats { get => GetB(SH.LongPartsAcrossSlats); set => Set(SH.LongPartsAcrossSlats, value); }
    }

    public static class NestCAMSettingsExtensions
    {
        extension(CutCAMSettings s)
        {
            /// <summary>The layout settings read from the same site</summary>
            public LayoutCAMSettings Layout => new(s.Site);
        }

        extension(CutConfig c)
        {
            /// <summary>The nesting settings of the configuration</summary>
            public NestCAMSettings SettingsNest => new(c);
        }
    }
}
