namespace Flux
{
    public partial class Part : ISheafSite
    {
        /// <summary>The part's own settings values (saved with the part); the rest come from the program's settings</summary>
        public Dictionary<SH, object> SHDict { get; set; } = [];
        public ISheafSite SHParent => FX.Settings.Site;
        public string SHName => DisplayName;

        /// <summary>The part's settings, as the settings dialog shows them</summary>
        public PartSettings Settings => new(this);
    }

    /// <summary>The settings of a part</summary>
    public class PartSettings(Part part) : Sheaf(part)
    {
        /// <summary>The sheet's film and treatment (".Info")</summary>
        [Nom(630)]
        public PartInfoSettings Info => new(part);

        /// <summary>How the drawing's dimensions look</summary>
        public DimSettings Dimensions => part.Dwg?.DimSettings ?? new();

        /// <summary>The trimming fixture's settings</summary>
        public TrimCAMSettings Trim => new(part);
    }

    /// <summary>What the sheet of a part is like: film and surface treatment (they choose the laser page)</summary>
    public class PartInfoSettings(Part part) : Sheaf(part)
    {
        public EFilm Film { get => Get<EFilm>(SH.Film); set => Set(SH.Film, value); }
        public ETreatment Treatment { get => Get<ETreatment>(SH.Treatment); set => Set(SH.Treatment, value); }
    }
}
