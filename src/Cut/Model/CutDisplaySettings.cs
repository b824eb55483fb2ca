namespace Flux
{
    /// <summary>How the cutting view shows a technology (kept with the technology).</summary>
    public class CutDisplaySettings : Sheaf
    {
        public CutDisplaySettings() : base(new SheafHolder("Display", null)) { }

        /// <summary>Show the traverse lines between the cuts (the view is drawn again)</summary>
        public bool ShowSequenceLines { get => GetB(SH.ShowSequenceLines); set { Set(SH.ShowSequenceLines, value); Lux.Invalidate(); } }
    }
}
