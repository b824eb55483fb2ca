namespace Flux
{
    public partial class LayEditor
    {
        /// <summary>The layout agent that shows and edits the layout</summary>
        private LayoutAgent Agent;
    }
}
