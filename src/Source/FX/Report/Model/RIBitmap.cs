namespace Flux;

/// <summary>A picture from an image file, fitted into the frame keeping its proportions. The file's bytes are kept in
/// the template, unless OnlyLink (then the file is read when drawn).</summary>
public class RIBitmap : RItem
{
    public RIBitmap(Report owner) : base(owner, null) { }

    /// <summary>The image file; setting it reads the file</summary>
    public string Filename
    {
        get => mFile;
        set
        {
            mFile = value;
            mFigure = null;
            Data = value != null && File.Exists(value) ? File.ReadAllBytes(value) : null;
        }
    }

    /// <summary>The template keeps only the file name</summary>
    public bool OnlyLink { get; set; }

    /// <summary>The bytes of the image file (kept in the template unless OnlyLink)</summary>
    public byte[] Data
    {
        get => mData;
        set { mData = value; mFigure = null; }
    }

    /// <summary>The decoded picture (null if there is none or it cannot be read)</summary>
    public Figure GetFigure()
    {
        if (mFigure != null || Figure.LoadBitmap == null) return mFigure;
        var bytes = OnlyLink && mFile != null && File.Exists(mFile) ? File.ReadAllBytes(mFile) : mData;
        if (bytes == null) return null;
        using var stm = new MemoryStream(bytes);
        return mFigure = Figure.LoadBitmap(stm);
    }

    /// <summary>The largest rectangle of the picture's proportions centred in the frame</summary>
    public static Bound2 Fit(Bound2 frame, double width, double height)
    {
        double f = Math.Min(frame.Width / width, frame.Height / height);
        var c = frame.Midpoint;
        return new Bound2(c.X - width * f / 2, c.Y - height * f / 2, c.X + width * f / 2, c.Y + height * f / 2);
    }

    public override double Render(IPageDevice dev, Report.EView view)
    {
        DrawFrame(dev, Bound);
        var fig = GetFigure();
        if (fig != null)
            dev.DrawFigure(fig, Fit(Bound, fig.Width, fig.Height));
        else
        {
            Settings.SetFont(dev);
            dev.Alignment = ETextAlign.MC;
            dev.DrawText(mFile == null ? "[Bitmap]" : System.IO.Path.GetFileName(mFile), Bound);
        }
        return Bound.YMax;
    }

    string mFile;
    byte[] mData;
    Figure mFigure;
}
