using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Flux.Composites;

/// <summary>WPF images of figures (kept out of Figure, which stays free of WPF)</summary>
public static class FigureImaging
{
    extension(Figure figure)
    {
        /// <summary>The bitmap figure as a frozen WPF image (null for an au figure)</summary>
        public BitmapSource Bitmap
        {
            get
            {
                if (figure.Fmt == Figure.EFmt.au) return null;
                var fmt = figure.Fmt == Figure.EFmt.BGRA ? PixelFormats.Bgra32 : PixelFormats.Bgr24;
                var bmp = BitmapSource.Create(figure.Width, figure.Height, 96, 96, fmt, null, figure.Data, figure.Stride);
                bmp.Freeze();
                return bmp;
            }
        }
    }
}
