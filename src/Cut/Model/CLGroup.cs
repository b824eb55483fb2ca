namespace Flux
{
    /// <summary>Parts nested together and cut with common lines: one drawing holding the parts side by side, whose
    /// cuts (CLLaserCut) cut each shared edge once and the outline of each island of parts.</summary>
    public partial class CLGroup : FlatTech
    {
        public CLGroup(Drawing2 dwg, CutConfig config) : base(dwg, config) { }
    }
}
