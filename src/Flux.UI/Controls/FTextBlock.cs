namespace Flux;

/// <summary>A short rich text: runs of text, each in one of the block's font styles (UI.MakeTextBlock shows it)</summary>
public sealed class FTextBlock
{
    /// <summary>A font style: size in points, colour, bold, italics</summary>
    public sealed record FontStyle(double FontSize, Color32 Foreground, bool Bold = false, bool Italics = false);

    /// <summary>A piece of text in the style numbered StyleNo</summary>
    public readonly record struct Run(string Text, int StyleNo);

    public FTextBlock(IReadOnlyList<FontStyle> styles) => Styles = styles;

    public IReadOnlyList<FontStyle> Styles { get; }
    public List<Run> Runs { get; } = [];

    /// <summary>Appends text in the given style</summary>
    public FTextBlock AddRun(string text, int styleNo)
    {
        if (styleNo < 0 || styleNo >= Styles.Count) throw new ArgumentOutOfRangeException(nameof(styleNo));
        Runs.Add(new Run(text, styleNo));
        return this;
    }

    /// <summary>The plain text of the runs</summary>
    public override string ToString() => string.Concat(Runs.Select(a => a.Text));
}
