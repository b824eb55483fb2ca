using System.Windows;
using System.Windows.Media;

namespace Flux
{
    /// <summary>A typeface that lays text out as a glyph run directly (no FormattedText): glyphs and advance widths
    /// come straight from the font, missing characters show the font's default glyph</summary>
    public class FastTypeface
    {
        public FastTypeface(FontFamily family, FontStyle style, FontWeight weight)
        {
            var tf = new Typeface(family, style, weight, FontStretches.Normal);
            if (!tf.TryGetGlyphTypeface(out mGlyphs))
                new Typeface("Arial").TryGetGlyphTypeface(out mGlyphs);
        }

        /// <summary>The glyph run of text at the given em size with its baseline origin; width is the run's advance</summary>
        public GlyphRun MakeGlyphRun(string text, double size, Point origin, out double width)
        {
            if (string.IsNullOrEmpty(text))
                text = " ";                                     // a glyph run holds at least one glyph
            var indices = new ushort[text.Length];
            var advances = new double[text.Length];
            width = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (!mGlyphs.CharacterToGlyphMap.TryGetValue(text[i], out var glyph))
                    glyph = 0;
                indices[i] = glyph;
                advances[i] = mGlyphs.AdvanceWidths[glyph] * size;
                width += advances[i];
            }
#pragma warning disable CS0618 // the constructor without pixelsPerDip: the run is drawn at the panel's own scale
            return new GlyphRun(mGlyphs, 0, false, size, indices, origin, advances, null, null, null, null, null, null);
#pragma warning restore CS0618
        }

        readonly GlyphTypeface mGlyphs;
    }
}
