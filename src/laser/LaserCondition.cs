namespace Flux
{
    /// <summary>A cutting or piercing condition of a laser database page: one value per field (power, speed...),
    /// the geometry size it applies up to (0: any size), the drawing layer that selects it, and its own settings
    /// (leads, pierce...) inherited from the page.</summary>
    public class LaserCondition : ISheafSite
    {
        public LaserCondition(LaserDBPage page, ELaserConditionKind kind, string name)
        {
            Page = page;
            Kind = kind;
            Name = name;
        }

        /// <summary>The kinds by their older names (the values of ELaserConditionKind)</summary>
        public static class EKind
        {
            public const ELaserConditionKind Cut = ELaserConditionKind.Cut, kind_cut = Cut;
            public const ELaserConditionKind Pierce = ELaserConditionKind.Pierce, kind_pierce = Pierce;
        }

        public LaserDBPage Page { get; internal set; }
        /// <summary>The page of the condition</summary>
        public LaserDBPage Owner => Page;
        public ELaserConditionKind Kind { get; }
        public string Name { get; set; }

        /// <summary>The largest area (mm²) of a contour cut with this condition; 0 for any size</summary>
        public float GeomSize { get; set; }

        /// <summary>The drawing layer whose contours use this condition (empty: none)</summary>
        public string Layer { get; set; } = "";

        public List<LaserDBFieldValue> Values { get; } = [];

        /// <summary>The value of the named field (null if the condition has none)</summary>
        public LaserDBFieldValue this[string field] => Values.FirstOrDefault(a => a.Field.Name == field);

        /// <summary>The float value of the named field, or def</summary>
        public float GetF(string field, float def = 0) => this[field]?.ValueF ?? def;

        /// <summary>Id of the condition within its page (its index among the page's conditions)</summary>
        public int Id => Page?.Conditions.IndexOf(this) ?? -1;

        /// <summary>Is it the page's standard condition of its kind (for any size, on no layer)?</summary>
        public bool IsStdCC => GeomSize <= 0 && string.IsNullOrEmpty(Layer);

        /// <summary>Width of the cut (mm): the condition's "Kerf" field</summary>
        public float KerfWidth => GetF("Kerf");

        public LaserCondition Clone(LaserDBPage page)
        {
            var c = new LaserCondition(page, Kind, Name) {
                GeomSize = GeomSize, Layer = Layer,
                SHDict = SHDict == null ? null : new(SHDict),
            };
            c.Values.AddRange(Values.Select(a => new LaserDBFieldValue(a.Field, a.Value)));
            return c;
        }

        // ISheafSite
        public Dictionary<SH, object> SHDict { get; set; }
        public ISheafSite SHParent => Page;
        public string SHName => Name;

        public override string ToString() => Name;
    }
}
