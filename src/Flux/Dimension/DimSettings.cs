namespace Flux
{
    /// <summary>How a drawing's dimensions look: extension and offset of their lines, text size, decimals.</summary>
    [Serializable]
    public class DimSettings
    {
        /// <summary>How far extension lines run past the dimension line.</summary>
        public double DimExtend { get; set; } = 2;
        /// <summary>The gap between the measured point and the start of its extension line.</summary>
        public double DimOffset { get; set; } = 1;
        public double DimTxtSize { get; set; } = 3.5;
        /// <summary>Decimals shown for lengths.</summary>
        public int DimLinDecimals { get; set; } = 2;
        /// <summary>Decimals shown for angles (degrees).</summary>
        public int DimAngDecimals { get; set; } = 1;
        public double ArrowSize { get; set; } = 2.5;
    }
}
