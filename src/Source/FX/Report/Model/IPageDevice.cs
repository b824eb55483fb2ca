namespace Flux;

/// <summary>Where a report draws: the designer's canvas (WPFPageDevice), a printer, a test recorder. Coordinates are
/// page points (1/72 inch, Y down), taken through the pushed matrices. Setters set the state of the next drawings.</summary>
public interface IPageDevice
{
    /// <summary>The part of the page inside the margins</summary>
    Bound2 UsableRect { get; set; }
    /// <summary>The number of the page being drawn (1 for the first)</summary>
    int PageNo { get; set; }

    Color32 FillColor { set; }
    Color32 StrokeColor { set; }
    Color32 TextColor { set; }
    float StrokeWidth { set; }
    ELType LineType { set; }
    EImgInterp ImgInterp { set; }
    ETextAlign Alignment { set; }
    string FontFamily { set; }
    float FontSize { set; }
    bool Bold { set; }
    bool Italic { set; }

    void DrawShape(Pline pline);
    void DrawShapes(IEnumerable<Pline> plines);
    void DrawRectangle(Bound2 b);
    /// <summary>Draws one line of text in the rectangle, placed by Alignment</summary>
    void DrawText(string text, Bound2 rect);
    /// <summary>Draws a picture stretched over the rectangle</summary>
    void DrawFigure(Figure figure, Bound2 rect);

    /// <summary>Draws through mat (then the matrices pushed before) until PopMatrix</summary>
    void PushMatrix(Matrix2 mat);
    void PopMatrix();

    /// <summary>The drawings until EndItem belong to the item</summary>
    void StartItem(object item);
    void EndItem();

    /// <summary>A document begins; the device is on page 1</summary>
    void StartDoc(string signature, string fontFamily, float fontSize);
    /// <summary>Starts the next page (PageNo counts up)</summary>
    void StartPage(float xPage, float yPage);
    void EndPage();
    void EndDoc();
}
