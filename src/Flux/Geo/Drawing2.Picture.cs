namespace Flux
{
    /// <summary>A part's drawing in a report: its part polylines fitted into the picture's frame</summary>
    public partial class Drawing2 : IPictureSource
    {
        RIPicture.ERender IPictureSource.Flags => RIPicture.ERender.Pdf | RIPicture.ERender.Only2D;

        void IPictureSource.Render(IPageDevice dev, Bound2 rect, RIPicture picture)
        {
            if (!Bound.IsEmpty)
                dev.DrawFigure(Figure.FromPlines(E2PlinesStd.Select(a => a.Pline), Bound), RIBitmap.Fit(rect, Bound.Width, Bound.Height));
        }
    }
}
