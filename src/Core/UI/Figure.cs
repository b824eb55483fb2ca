namespace Flux;

/// <summary>A picture kept as raw data: a bitmap (pixel rows of Stride bytes) or, as au, a stored set of plines.
/// Other parts of the program add their members in their own files.</summary>
public sealed partial class Figure
{
    /// <summary>The data format: BGR = 3 bytes a pixel (blue, green, red), BGRA = 4, au = serialized plines</summary>
    public enum EFmt { BGR, BGRA, au }

    public Figure(EFmt fmt, byte[] data, int width, int height, int stride)
    {
        if (fmt != EFmt.au && (stride < width * BytesPerPixel(fmt) || data.Length < stride * height))
            throw new ArgumentException("The data does not hold the picture's rows");
        (Fmt, Data, Width, Height, Stride) = (fmt, data, width, height, stride);
    }

    public EFmt Fmt { get; }
    public byte[] Data { get; }
    public int Width { get; }
    public int Height { get; }
    /// <summary>The bytes of one row of pixels</summary>
    public int Stride { get; }
    /// <summary>The file it was read from, if any</summary>
    public string Filename { get; set; }

    public static int BytesPerPixel(EFmt fmt) => fmt switch { EFmt.BGR => 3, EFmt.BGRA => 4, _ => 0 };

    /// <summary>Reads a bitmap file (png, jpg, bmp...) from a stream; null if it is not one. Set by UI.Init (decoding needs WPF).</summary>
    public static Func<Stream, Figure> LoadBitmap;
}
