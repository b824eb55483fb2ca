using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Flux
{
    /// <summary>Renders the small Markdown of tooltips and prompts: "# " headings, "- " or "* " bullets,
    /// paragraphs split by line breaks, **bold**, *italic* and `code` inside a line</summary>
    public static class Markdown
    {
        /// <summary>A StackPanel of one text block per line, wrapped at width (NaN: no wrapping)</summary>
        public static FrameworkElement Render(this string text, double width = 400, Theme.EFont font = Theme.EFont.Normal)
        {
            var panel = new StackPanel();
            foreach (var raw in (text ?? "").Replace("\r", "").Split('\n'))
            {
                var line = raw.TrimEnd();
                var tb = new TextBlock { TextWrapping = TextWrapping.Wrap }.SetFont(font);
                if (!double.IsNaN(width)) tb.MaxWidth = width;
                if (line.Length == 0) { tb.FontSize = Theme.Size(font) / 2; panel.Children.Add(tb); continue; }
                var m = Regex.Match(line, @"^(#{1,3})\s+(.*)$");
                if (m.Success)
                {   tb.FontWeight = FontWeights.Bold;
                    tb.FontSize = Theme.Size(font) + 2 * (4 - m.Groups[1].Length);
                    line = m.Groups[2].Value;
                }
                else if ((m = Regex.Match(line, @"^\s*[-*•]\s+(.*)$")).Success)
                {   tb.Inlines.Add(new Run("•  "));
                    tb.Margin = new Thickness(8, 0, 0, 0);
                    line = m.Groups[1].Value;
                }
                AddInlines(tb.Inlines, line);
                panel.Children.Add(tb);
            }
            return panel;
        }

        // **bold**, *italic* and `code` spans; the rest is plain text
        static void AddInlines(InlineCollection inlines, string line)
        {
            int at = 0;
            foreach (Match m in Regex.Matches(line, @"\*\*(.+?)\*\*|\*(.+?)\*|`(.+?)`"))
            {
                if (m.Index > at) inlines.Add(new Run(line[at..m.Index]));
                if (m.Groups[1].Success) inlines.Add(new Bold(new Run(m.Groups[1].Value)));
                else if (m.Groups[2].Success) inlines.Add(new Italic(new Run(m.Groups[2].Value)));
                else inlines.Add(new Run(m.Groups[3].Value) { FontFamily = new FontFamily("Consolas") });
                at = m.Index + m.Length;
            }
            if (at < line.Length) inlines.Add(new Run(line[at..]));
        }
    }

    public static class MarkdownExtensions
    {
        /// <summary>The text rendered by Markdown.Render</summary>
        public static FrameworkElement Markdown(this string text) => text.Render();
    }
}
