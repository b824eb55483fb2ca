using System.Text.RegularExpressions;

namespace Flux
{
    /// <summary>A rule that marks a text on the part (a laser marking): which part of the part's note is written
    /// (TextExp), its height, orientation and where it stands.</summary>
    public sealed class TextMarkRule : IEquatable<TextMarkRule>
    {
        public enum ETextMarkOrientation
        {
            Horizontal,
            Vertical,
        }

        public bool Disabled { get; set; }
        /// <summary>A regular expression matched against the note (empty: ".*", the whole note), optionally followed by
        /// "$n" (after the expression's own "$" anchor): the text marked is then the n-th parenthesised group (0 the
        /// first), else the whole match</summary>
        public string TextExp { get; set; }
        /// <summary>Height of the letters (mm)</summary>
        public float Height { get; set; } = 5;
        public ETextMarkOrientation Orientation { get; set; }
        public EHorizontalAlignment HAlignment { get; set; } = EHorizontalAlignment.Center;
        public EVerticalAlignment VAlignment { get; set; } = EVerticalAlignment.Center;

        public TextMarkRule Clone() => (TextMarkRule)MemberwiseClone();

        public bool Equals(TextMarkRule o) => o != null && o.Disabled == Disabled && o.TextExp == TextExp && o.Height == Height
                                              && o.Orientation == Orientation && o.HAlignment == HAlignment && o.VAlignment == VAlignment;
        public override bool Equals(object obj) => Equals(obj as TextMarkRule);
        public override int GetHashCode() => HashCode.Combine(Disabled, TextExp, Height, Orientation, HAlignment, VAlignment);

        /// <summary>The text the rule marks for the note, or null when the rule is disabled or does not match</summary>
        public string Match(string note)
        {
            if (Disabled || note == null)
                return null;
            var exp = string.IsNullOrEmpty(TextExp) ? ".*" : TextExp;
            int group = -1;
            var tail = Regex.Match(exp, @"\$(\d+)$");
            if (tail.Success && tail.Index > 0)
            {   group = int.Parse(tail.Groups[1].Value);
                exp = exp[..(tail.Index + 1)];                                      // keep the "$" anchor
            }
            var m = Regex.Match(note, exp);
            if (!m.Success)
                return null;
            return group >= 0 && group + 1 < m.Groups.Count ? m.Groups[group + 1].Value : m.Value;
        }

        /// <summary>The marking of the text, aligned in the part's extent as the rule says (one letter height in from
        /// its edges). Its point is not a drawing entity: tooling makes it again.</summary>
        public LaserText MakeMarking(string text, Bound2 extent, CutConfig config)
        {
            var lt = new LaserText(new E2Point(Point2.Zero), config) {
                Text = text, FontHeight = Height, Angle = Orientation == ETextMarkOrientation.Vertical ? Math.PI / 2 : 0 };
            var b = new Bound2(lt.Toolpaths);
            double x = HAlignment switch {
                EHorizontalAlignment.Left => extent.XMin + Height - b.XMin,
                EHorizontalAlignment.Right => extent.XMax - Height - b.XMax,
                _ => extent.Midpoint.X - b.Midpoint.X };
            double y = VAlignment switch {
                EVerticalAlignment.Bottom => extent.YMin + Height - b.YMin,
                EVerticalAlignment.Top => extent.YMax - Height - b.YMax,
                _ => extent.Midpoint.Y - b.Midpoint.Y };
            lt.Position = new Point2(x, y);
            return lt;
        }
    }
}
