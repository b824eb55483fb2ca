namespace Flux
{
    /// <summary>A settings row mapping an imported layer name (and colour) to the use its entities get.</summary>
    [Serializable]
    public class LayerUse
    {
        public string Name { get; set; }
        public Color32 Color { get; set; }
        public Layer2.EUse Use { get; set; }

        /// <summary>The name as a regular expression matching whole layer names, any case: '*' stands for any
        /// characters, '?' for one.</summary>
        public string RegExpForWildcard
            => "(?i)^" + System.Text.RegularExpressions.Regex.Escape(Name ?? "").Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
    }
}
