namespace Flux
{
    public partial class FluxSettings
    {
        /// <summary>The site, to watch for changes (FX.Settings: the program's settings)</summary>
        public INotifyPropChanged SSite => Site as INotifyPropChanged;

        /// <summary>Drawing (tree path ".Dwg")</summary>
        public DwgSettings Dwg => new(Site);
    }

    /// <summary>The drawing settings</summary>
    public class DwgSettings(ISheafSite site) : Sheaf(site)
    {
        /// <summary>Layers (".Dwg.Layers")</summary>
        public DwgLayerSettings Layers => new(Site);
    }

    /// <summary>The layers a new drawing starts with</summary>
    public class DwgLayerSettings(ISheafSite site) : Sheaf(site)
    {
        [Skip]
        public Layer2[] DwgLayers { get => Get<Layer2[]>(SH.DwgLayers); set => Set(SH.DwgLayers, value); }
    }
}
