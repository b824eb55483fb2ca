namespace Flux
{
    /// <summary>A page of a laser database: the material, thickness, surface, gas and process it is for, and its
    /// cutting and piercing conditions. Its settings (contour directions, wire joints, part gap...) are inherited
    /// from the book and overridden per page.</summary>
    public class LaserDBPage : ISheafSite
    {
        public LaserDBPage(LaserDBBook owner, int id)
        {
            Owner = owner;
            Id = id;
        }

        public LaserDBBook Owner { get; internal set; }
        /// <summary>The page number within its book (the same page of the factory book has the same id)</summary>
        public int Id { get; }
        /// <summary>The page's name, also its name in the NC program</summary>
        public string PageName { get; set; } = "";
        public string Material { get; set; } = "";
        public float Thickness { get; set; }
        public Sheaf.EFilm Film { get; set; }
        public Sheaf.ETreatment SurfaceTreatment { get; set; }
        public EGasTypes GasType { get; set; }
        public ELaserProcessTypes ProcType { get; set; }
        public ELaserProcessOptions ProcOptions { get; set; }
        public string Remarks { get; set; } = "";
        public float FocalLength { get; set; }
        public string Lense { get; set; } = "";
        public List<LaserCondition> Conditions { get; } = [];
        /// <summary>The conditions (cutting ones first in the files)</summary>
        public List<LaserCondition> Conds => Conditions;

        /// <summary>The condition of the id (null if none)</summary>
        public LaserCondition GetCC(int id) => id >= 0 && id < Conditions.Count ? Conditions[id] : null;

        /// <summary>The conditions for a kind of cut</summary>
        public IEnumerable<LaserCondition> GetCCs(ECut cut)
            => Conditions.Where(a => a.Kind == (cut == ECut.PIERCE ? ELaserConditionKind.Pierce : ELaserConditionKind.Cut));

        /// <summary>The names of the cutting conditions (as the condition choices show them)</summary>
        public string[] XLatedCutConditionNames => Conditions.Where(a => a.Kind == ELaserConditionKind.Cut).Select(a => a.Name).ToArray();

        /// <summary>The kerf of the standard cutting condition</summary>
        public float StdKerfWidth => (Conditions.FirstOrDefault(a => a.Kind == ELaserConditionKind.Cut && a.IsStdCC)
                                      ?? Conditions.FirstOrDefault(a => a.Kind == ELaserConditionKind.Cut))?.KerfWidth ?? 0;

        /// <summary>Can the page vaporize (film removal) before cutting?</summary>
        public bool SupportsVaporization => ProcType == ELaserProcessTypes.Vaporize;

        /// <summary>Is the page of the factory book (not added by the user)?</summary>
        public bool IsFactoryPage => Owner != null && (Owner.IsFactory || Owner.Factory?.Pages.Any(a => a.Id == Id) == true);

        /// <summary>How many times the page was chosen</summary>
        public int GetUsageCount() => mUsage;

        /// <summary>Counts one more use of the page; returns the page</summary>
        public LaserDBPage Used()
        {
            mUsage++;
            return this;
        }
        internal int mUsage;

        /// <summary>"name: material thickness gas"</summary>
        public string GetDescription() => $"{PageName}: {Material} {Thickness.ToString(System.Globalization.CultureInfo.InvariantCulture)} {GasType}";

        /// <summary>The cutting condition for a contour of the given area (mm²) on the given layer: the one of the
        /// layer, else the smallest whose GeomSize holds the area, else the one for any size (GeomSize 0); an area of 0
        /// (an open line, a point) has no size and gets the one for any size</summary>
        public LaserCondition GetCondition(ELaserConditionKind kind, double area, string layer = null)
        {
            var all = Conditions.Where(a => a.Kind == kind).ToList();
            if (!string.IsNullOrEmpty(layer) && all.FirstOrDefault(a => a.Layer == layer) is { } byLayer)
                return byLayer;
            return all.Where(a => a.GeomSize > 0 && area > 0 && area <= a.GeomSize).OrderBy(a => a.GeomSize).FirstOrDefault()
                ?? all.FirstOrDefault(a => a.GeomSize <= 0) ?? all.LastOrDefault();
        }

        /// <summary>A copy of this page with another id, name, material and options (its conditions copied)</summary>
        public LaserDBPage WithOptions(int id, LaserDBBook book, string name, Material matl, float thickness,
                                       Sheaf.ETreatment treatment, Sheaf.EFilm film, EGasTypes gas, ELaserProcessTypes procType,
                                       float focalLength, string lense, ELaserProcessOptions options)
        {
            var page = new LaserDBPage(book, id) {
                PageName = name, Material = matl?.Name ?? Material, Thickness = thickness, SurfaceTreatment = treatment,
                Film = film, GasType = gas, ProcType = procType, FocalLength = focalLength, Lense = lense ?? "",
                ProcOptions = options, Remarks = Remarks, SHDict = SHDict == null ? null : new(SHDict),
            };
            page.Conditions.AddRange(Conditions.Select(a => a.Clone(page)));
            return page;
        }

        // ISheafSite
        public Dictionary<SH, object> SHDict { get; set; }
        public ISheafSite SHParent => Owner;
        public string SHName => PageName;

        public override string ToString() => GetDescription();
    }
}
