namespace Flux
{
    /// <summary>A sheet material: its name, the other names it goes by, and its K-factor.</summary>
    public class Material
    {
        /// <summary>The K-factor used when nothing better is known.</summary>
        public const double DefaultKFactor = 0.4;

        public Material(string name, double kFactor, params string[] altNames)
            => (Name, KFactor, AltNames) = (name, kFactor, [name, .. altNames]);

        public string Name { get; }
        /// <summary>Every name the material answers to (its own first).</summary>
        public string[] AltNames { get; private set; }
        /// <summary>The K-factor for a bend whose inner radius is large against the thickness.</summary>
        public double KFactor { get; set; }

        /// <summary>The K-factor for a bend of inner radius r in thickness t (DIN 6935: (0.65 + 0.5 lg(r/t)) / 2,
        /// no more than the material's own K-factor).</summary>
        public double GetKFactor(double t, double r)
        {
            if (!(t > 0) || !(r > 0)) return KFactor;
            return Math.Clamp((0.65 + 0.5 * Math.Log10(r / t)) / 2, 0.2, KFactor);
        }

        /// <summary>The materials the program knows.</summary>
        public static IReadOnlyList<Material> All => sAll;

        /// <summary>The material of that name (or alternative name, case-insensitive); if none, the first material when
        /// lenient, else null.</summary>
        public static Material Find(string name, bool lenient)
        {
            var m = sAll.FirstOrDefault(a => a.AltNames.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
            return m ?? (lenient ? sAll[0] : null);
        }

        /// <summary>Records that the user's material name means this material (it becomes one of its names).</summary>
        public static void UserMapped(Material matl, string userName)
        {
            if (string.IsNullOrWhiteSpace(userName)) return;
            foreach (var m in sAll.Where(a => a != matl))
                m.AltNames = m.AltNames.Where(n => n == m.Name || !string.Equals(n, userName, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (!matl.AltNames.Contains(userName, StringComparer.OrdinalIgnoreCase))
                matl.AltNames = [.. matl.AltNames, userName];
        }

        public override string ToString() => Name;

        static readonly List<Material> sAll =
        [
            new("Steel", 0.45, "St37", "S235", "DC01", "Mild steel"),
            new("Stainless", 0.45, "1.4301", "V2A", "304", "Inox"),
            new("Aluminium", 0.43, "AlMg3", "Aluminum", "5754"),
            new("Copper", 0.42, "Cu"),
            new("Brass", 0.42, "CuZn37"),
            new("Galvanized", 0.45, "DX51D", "Zinc coated"),
        ];
    }
}
