namespace Flux;

/// <summary>The page of a report: its size and margins (in points, 1/72 inch), the gutter kept between items
/// (the designer snaps to it) and the settings new items start from. Changes tell the report's watchers.</summary>
public class ReportSettings
{
    public ReportSettings(Report owner) => mOwner = owner;

    /// <summary>The page size; A4 portrait by default</summary>
    public Size2 PageSize
    {
        get => mPageSize;
        set { mPageSize = value; mOwner?.PFire(EProp.RepoSheetSize); }
    }

    public Margin2 RepMargin
    {
        get => mMargin;
        set { mMargin = value; mOwner?.PFire(EProp.ReportSettings); }
    }

    /// <summary>The gap between neighbouring items</summary>
    public double RepGutter { get; set; } = 6;

    /// <summary>The settings new items copy</summary>
    public RItemSettings RItemDefault { get; set; } = new();

    /// <summary>The page inside the margins</summary>
    public Bound2 UsableRect => new(mMargin.Left, mMargin.Top, mPageSize.X - mMargin.Right, mPageSize.Y - mMargin.Bottom);

    readonly Report mOwner;
    Size2 mPageSize = new(595, 842);
    Margin2 mMargin = new(36, 36, 36, 36);
}
