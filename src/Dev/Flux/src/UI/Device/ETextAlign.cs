namespace Flux;

/// <summary>Where a text's anchor point lies on the text. The values run 1..9 over a 3x3 grid, row by row from the top
/// ((a-1)%3: left, centre, right; (a-1)/3: top, middle, bottom), then the baseline. No aliases: panels list the values.</summary>
public enum ETextAlign
{
    TopLeft = 1, Top, TopRight,
    /// <summary>Middle row; END: the text starts at the anchor (the end of a leader)</summary>
    END, MC, Right,
    BottomLeft, Bottom, BottomRight,
    BaselineLeft,
}
