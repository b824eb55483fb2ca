namespace Flux;

/// <summary>Bitmap figures made by the program: blank pictures, pixels, and line drawings of plines</summary>
public sealed partial class Figure
{
    /// <summary>A white BGR picture of the given size in pixels</summary>
    public static Figure Blank(NPoint2 size) => Blank(size, Color32.White);

    /// <summary>A BGR picture of the given size filled with a colour</summary>
    public static Figure Blank(NPoint2 size, Color32 bg)
    {
        int w = Math.Max(1, (int)size.X), h = Math.Max(1, (int)size.Y), stride = w * 3;
        var data = new byte[stride * h];
        for (int i = 0; i < data.Length; i += 3) (data[i], data[i + 1], data[i + 2]) = (bg.B, bg.G, bg.R);
        return new Figure(EFmt.BGR, data, w, h, stride);
    }

    /// <summary>The picture as a BMP file (24 bits a pixel, rows bottom up, each padded to 4 bytes), which the bitmap
    /// decoders read</summary>
    public byte[] ToBmp()
    {
        int row = (Width * 3 + 3) & ~3, bpp = BytesPerPixel(Fmt);
        var bmp = new byte[54 + row * Height];
        void Int(int at, int value) => BitConverter.TryWriteBytes(bmp.AsSpan(at), value);
        (bmp[0], bmp[1], bmp[26], bmp[28]) = ((byte)'B', (byte)'M', 1, 24);
        Int(2, bmp.Length); Int(10, 54); Int(14, 40); Int(18, Width); Int(22, Height); Int(34, row * Height);
        for (int y = 0; y < Height; y++)
            for (int x = 0; x < Width; x++)
                Array.Copy(Data, y * Stride + x * bpp, bmp, 54 + (Height - 1 - y) * row + x * 3, 3);
        return bmp;
    }

    /// <summary>Sets pixel (x, y), counted from the top left; pixels outside are skipped</summary>
    public void SetPixel(int x, int y, Color32 c)
    {
        if (Fmt == EFmt.au || x < 0 || y < 0 || x >= Width || y >= Height) return;
        int i = y * Stride + x * BytesPerPixel(Fmt);
        (Data[i], Data[i + 1], Data[i + 2]) = (c.B, c.G, c.R);
        if (Fmt == EFmt.BGRA) Data[i + 3] = c.A;
    }

    /// <summary>A picture of the given size showing the plines, scaled to fit with a small margin, y up</summary>
    public static Figure Draw(IEnumerable<Pline> plines, NPoint2 size, Color32 bg, Color32 ink)
    {
        var fig = Blank(size, bg);
        var list = plines.Where(a => a != null && a.Count > 0).ToList();
        var bound = new Bound2(list);
        if (bound.IsEmpty) return fig;
        double margin = 4, scale = Math.Min((fig.Width - 2 * margin) / Math.Max(bound.Width, 1e-9), (fig.Height - 2 * margin) / Math.Max(bound.Height, 1e-9));
        double ox = (fig.Width - bound.Width * scale) / 2, oy = (fig.Height - bound.Height * scale) / 2;
        (double, double) Px(Point2 p) => (ox + (p.X - bound.XMin) * scale, fig.Height - oy - (p.Y - bound.YMin) * scale);
        foreach (var pl in list)
            foreach (var s in pl.Segs)
            {
                // arcs are followed in steps of about one pixel
                int n = s.IsCurved ? Math.Max(2, (int)(s.Length * scale)) : 1;
                var prev = Px(s.A);
                for (int k = 1; k <= n; k++)
                {
                    var next = Px(s.GetPointAt((double)k / n));
                    fig.Line(prev, next, ink);
                    prev = next;
                }
            }
        return fig;
    }

    void Line((double X, double Y) a, (double X, double Y) b, Color32 c)
    {
        int steps = (int)Math.Ceiling(Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y)));
        for (int k = 0; k <= steps; k++)
        {
            double t = steps == 0 ? 0 : (double)k / steps;
            SetPixel((int)Math.Round(a.X + (b.X - a.X) * t), (int)Math.Round(a.Y + (b.Y - a.Y) * t), c);
        }
    }
}
