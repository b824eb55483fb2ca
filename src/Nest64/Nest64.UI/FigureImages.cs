using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Flux
{
    /// <summary>WPF images of figures (kept out of Figure, which stays free of WPF)</summary>
    public static class FigureImages
    {
        /// <summary>The figure as an image of width x height (0: 200 wide, or as high as the figure's proportion
        /// makes it); the plines of an au figure are drawn in black, Y up</summary>
        public static Image ToImage(this Figure fig, double width, double height)
        {
            ImageSource src;
            if (fig.Fmt == Figure.EFmt.au)
            {   var (plines, ext) = fig.GetPlines();
                var geo = new GeometryGroup();
                foreach (var pl in plines)
                    geo.Children.Add(ToGeometry(pl, ext.YMax));
                double scale = ext.Width > 0 ? (width > 0 ? width : 200) / ext.Width : 1;
                var frame = new RectangleGeometry(new Rect(ext.XMin, 0, ext.Width, ext.Height));
                var group = new DrawingGroup();
                group.Children.Add(new GeometryDrawing(null, new Pen(Brushes.Transparent, 0), frame));
                group.Children.Add(new GeometryDrawing(null, new Pen(Brushes.Black, 1 / scale), geo));
                src = new DrawingImage(group);
            }
            else
            {   var fmt = fig.Fmt == Figure.EFmt.BGRA ? PixelFormats.Bgra32 : PixelFormats.Bgr24;
                src = BitmapSource.Create(fig.Width, fig.Height, 96, 96, fmt, null, fig.Data, fig.Stride);
            }
            src.Freeze();
            var img = new Image { Source = src, Stretch = Stretch.Uniform };
            double aspect = fig.Width > 0 ? (double)fig.Height / fig.Width : 1;
            img.Width = width > 0 ? width : height > 0 ? height / aspect : 200;
            img.Height = height > 0 ? height : img.Width * aspect;
            return img;
        }

        /// <summary>The pline as a WPF path, Y flipped about top</summary>
        static Geometry ToGeometry(Pline pl, double top)
        {
            Point W(Point2 p) => new(p.X, top - p.Y);
            var segs = pl.Segs;
            var fig = new PathFigure { StartPoint = W(segs[0].A), IsClosed = pl.IsClosed, IsFilled = false };
            foreach (var s in segs)
            {   if (!s.IsCurved)
                    fig.Segments.Add(new LineSegment(W(s.B), true));
                else if (s.IsCircle)
                {   var opp = s.Center + (s.Center - s.A);
                    fig.Segments.Add(new ArcSegment(W(opp), new Size(s.Radius, s.Radius), 0, false, SweepDirection.Clockwise, true));
                    fig.Segments.Add(new ArcSegment(W(s.A), new Size(s.Radius, s.Radius), 0, false, SweepDirection.Clockwise, true));
                }
                else    // counter-clockwise with Y up is clockwise on the screen
                    fig.Segments.Add(new ArcSegment(W(s.B), new Size(s.Radius, s.Radius), 0, s.IsMajorArc,
                                                    s.IsCCW ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
            }
            return new PathGeometry([fig]);
        }
    }
}
