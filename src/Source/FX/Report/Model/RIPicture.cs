namespace Flux;

/// <summary>A picture of the data at Path (an IPictureSource: a part's drawing, a layout), fitted into the frame</summary>
public class RIPicture : RItem
{
    /// <summary>How a picture source can be drawn: into a PDF as vectors, only flat, only as a 3D model</summary>
    [Flags]
    public enum ERender { None = 0, Pdf = 1, Only2D = 2, Only3D = 4 }

    /// <summary>The picture's own options, shown in its panel</summary>
    [HubModify]
    public class PictureProps
    {
        /// <summary>The space kept free inside the frame</summary>
        public double Padding { get; set; } = 2;
        /// <summary>Draw a frame round the picture</summary>
        public bool Frame { get; set; }
    }

    public RIPicture(Report owner, string path) : base(owner, path) { }

    public PictureProps Props { get; } = new();

    /// <summary>Where the picture goes: the frame less the padding</summary>
    public Bound2 PictureRect => Bound.InflatedL(-Props.Padding);

    public override double Render(IPageDevice dev, Report.EView view)
    {
        DrawFrame(dev, Bound);
        var src = ShowsData(view) ? GetDataSource(Path) as IPictureSource : null;
        if (src != null)
            src.Render(dev, PictureRect, this);
        else
        {   // the placeholder: a crossed frame named by the path
            dev.StrokeColor = Color32.Gray(160);
            dev.StrokeWidth = 0.5f;
            dev.FillColor = Color32.Nil;
            var b = PictureRect;
            dev.DrawShapes([Pline.MakeRectangle(b), Pline.MakeLine(new(b.XMin, b.YMin), new(b.XMax, b.YMax)),
                Pline.MakeLine(new(b.XMin, b.YMax), new(b.XMax, b.YMin))]);
            Settings.SetFont(dev);
            dev.Alignment = ETextAlign.MC;
            dev.DrawText($"[{Path}]", b);
        }
        if (Props.Frame)
        {
            dev.StrokeColor = Settings.StrokeColor.IsNil ? Color32.Black : Settings.StrokeColor;
            dev.StrokeWidth = (float)Math.Max(Settings.StrokeWidth, 0.5);
            dev.FillColor = Color32.Nil;
            dev.DrawRectangle(PictureRect);
        }
        return Bound.YMax;
    }
}
