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
    }
}
