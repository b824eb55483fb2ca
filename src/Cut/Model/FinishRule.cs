namespace Flux
{
    /// <summary>A rule for what the machine does after cutting a contour: the contours of the kinds ContFlags that
    /// fit in Size (either way round) get the Action. The first enabled rule that fits a contour applies.</summary>
    public record struct FinishRule
    {
        [Flags]
        public enum EContourFlags
        {
            /// <summary>Holes</summary>
            Inner = 1,
            /// <summary>Outer contours of parts</summary>
            Outer = 2,
            /// <summary>Holes and outer contours</summary>
            All = Inner | Outer,
        }

        public FinishRule() { }

        public bool Disabled { get; set; }
        public EContourFlags ContFlags { get; set; } = EContourFlags.All;
        /// <summary>The largest size of the contours the rule applies to (mm)</summary>
        public Size2 Size { get; set; }
        public EAfterCut Action { get; set; }

        /// <summary>Does the rule apply to the closed contour?</summary>
        public readonly bool Fits(Pline contour)
        {
            if (Disabled || !contour.IsClosed)
                return false;
            var kind = contour.IsOuter ? EContourFlags.Outer : EContourFlags.Inner;
            if ((ContFlags & kind) == 0)
                return false;
            var b = contour.Bound;
            double small = Math.Min(b.Width, b.Height), large = Math.Max(b.Width, b.Height);
            return small <= Math.Min(Size.X, Size.Y) + GeoTol.Eps && large <= Math.Max(Size.X, Size.Y) + GeoTol.Eps;
        }

        /// <summary>The action of the first rule that fits the contour (None if no rule does)</summary>
        public static EAfterCut ActionFor(IEnumerable<FinishRule> rules, Pline contour)
            => rules.Where(a => a.Fits(contour)).Select(a => a.Action).FirstOrDefault();
    }
}
