namespace Flux
{
    /// <summary>The root of the settings tree that the settings dialog shows for a site (a cut configuration, a
    /// machine...): one group a technology, each reading and writing the values of the same site. Other technologies
    /// add their groups in their own part of this class.</summary>
    public partial class FluxSettings : Sheaf
    {
        public FluxSettings(ISheafSite site) : base(site) { }

        /// <summary>Cutting (tree path ".Cut")</summary>
        public CutCAMSettings Cut => new(Site);
    }
}
