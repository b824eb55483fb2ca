namespace Flux
{
    public partial class Part
    {
        /// <summary>Asks for a file name and saves there; the name, or null if cancelled or not saved.</summary>
        public string SaveAs()
        {
            if (!FX.GetSaveFilename(null, FileDialog.EPath.Parts, out string file, DisplayName, "Flux part|*.fx"))
                return null;
            return SaveFX(file) ? file : null;
        }
    }
}
