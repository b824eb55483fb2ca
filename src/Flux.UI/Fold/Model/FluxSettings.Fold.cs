namespace Flux
{
    public partial class FluxSettings
    {
        /// <summary>Panel bending (tree path ".Fold")</summary>
        public FoldCAMSettings Fold => new(Site);
    }
}
