namespace Flux
{
    /// <summary>How a drawing's dimensions look: extension and offset of their lines, text size, decimals (a page of the
    /// part settings; the values are the drawing's own).</summary>
    [Serializable]
    public class DimSettings() : Sheaf(null)
    {
        /// <summary>How far extension lines run past the dimension line.</summary>
        public double DimExtend { get => Get<double>(SH.DimExtend); set => Set(SH.DimExtend, value); }
        /// <summary>The gap between the measured point and the start of its extension line.</summary>
        public double DimOffset { get => Get<double>(SH.DimOffset); set => Set(SH.DimOffset, value); }
        public double DimTxtSize { get => Get<double>(SH.DimTxtSize); set => Set(SH.DimTxtSize, value); }
        /// <summary>Decimals shown for lengths.</summary>
        public int DimLinDecimals { get => Get<int>(SH.DimLinDecimals); set => Set(SH.DimLinDecimals, value); }
        /// <summary>Decimals shown for angles (degrees).</summary>
        public int DimAngDecimals { get => Get<int>(SH.DimAngDecimals); set => Set(SH.DimAngDecimals, value); }
        public double ArrowSize { get => Get<double>(SH.ArrowSize); set => Set(SH.ArrowSize, value); }
    }
}
