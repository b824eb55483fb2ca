namespace Flux
{
    /// <summary>The table of a cutting machine: its size; the sheet is not moved (repositioned) during a program.</summary>
    public class CutTable
    {
        public CutTable(Size2 size) => Size = size;

        public Size2 Size { get; }
        /// <summary>Can the machine move the sheet to cut it in several frames? (not the machines here)</summary>
        public bool CanReposition => false;
    }
}
