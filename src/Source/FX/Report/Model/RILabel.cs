namespace Flux;

/// <summary>A fixed text in the header font; with IsPageNo it is the page number ("&lt;Page&gt;" in the text is replaced
/// by the number) and shows on every page</summary>
public class RILabel : RItem
{
    public RILabel(Report owner, string text) : base(owner, null) => Text = text;

    public string Text { get; set; }
    /// <summary>The text in other languages (null: Text in all)</summary>
    public Dictionary<ELanguage, string> TextXL { get; set; }
    public bool IsPageNo { get; set; }

    /// <summary>The text in the current language, the page number put in</summary>
    public string GetText(int pageNo)
    {
        var text = TextXL != null && TextXL.TryGetValue(FX.Env.Language, out var t) ? t : Text;
        if (!IsPageNo || pageNo <= 0) return text;
        return text.Contains("<Page>") ? text.Replace("<Page>", pageNo.ToString()) : $"{text} {pageNo}";
    }

    public override double Render(IPageDevice dev, Report.EView view)
    {
        DrawFrame(dev, Bound);
        Settings.SetFont(dev, header: true);
        dev.DrawText(GetText(ShowsData(view) ? dev.PageNo : 0), Bound);
        return Bound.YMax;
    }
}
