namespace Flux
{
    /// <summary>An object that holds settings values keyed by SH (a machine, a laser page, a
    /// condition, a step, a config...). A key not set here is inherited from SHParent.</summary>
    public interface ISheafSite
    {
        /// <summary>The values set at this site (null when none).</summary>
        Dictionary<SH, object> SHDict { get; set; }

        /// <summary>The site values are inherited from (null at the top).</summary>
        ISheafSite SHParent { get; }

        /// <summary>The name shown where a value comes from.</summary>
        string SHName { get; }

        /// <summary>Drops from the given site the values this site already supplies.</summary>
        void Rebase(ISheafSite site) => Sheaf.Rebase(this, site);
    }
}
