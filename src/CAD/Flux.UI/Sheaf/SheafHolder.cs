namespace Flux
{
    /// <summary>A plain settings site: a name, a dictionary of values and the site it inherits from.</summary>
    public class SheafHolder : ISheafSite
    {
        public SheafHolder(string name, Dictionary<SH, object> dict, ISheafSite parent = null)
        {
            SHName      = name;
            SHDict      = dict;
            SHParent    = parent;
        }

        public Dictionary<SH, object>   SHDict { get; set; }
        public ISheafSite               SHParent { get; }
        public string                   SHName { get; }
    }
}
