using System.Globalization;

namespace Flux;

/// <summary>A colour as 8-bit alpha, red, green and blue, kept free of WPF (see WPFExtensions for brushes).
/// <see cref="Nil"/> (all zero) means "no colour of its own".</summary>
public readonly struct Color32 : IEquatable<Color32>
{
    public readonly byte A, R, G, B;

    public Color32(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }

    /// <summary>From 0xAARRGGBB.</summary>
    public Color32(uint argb) : this((int)(argb >> 16) & 255, (int)(argb >> 8) & 255, (int)argb & 255, (int)(argb >> 24)) { }

    /// <summary>From "#AARRGGBB" or "#RRGGBB" (opaque), as written by <see cref="ToString"/>.</summary>
    public Color32(string text)
    {
        var s = text.Trim().TrimStart('#');
        uint v = uint.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        if (s.Length <= 6) v |= 0xFF000000;
        this = new Color32(v);
    }

    public uint Argb => (uint)(A << 24 | R << 16 | G << 8 | B);

    public static readonly Color32 Nil = default;
    public bool IsNil => Argb == 0;

    /// <summary>True for colours darker than middle grey (by perceived brightness).</summary>
    public bool IsDark => 0.299 * R + 0.587 * G + 0.114 * B < 128;

    /// <summary>The same colour with another alpha (0 transparent .. 255 opaque).</summary>
    public Color32 WithAlpha(int a) => new(R, G, B, a);

    public static Color32 Gray(int level) => new(level, level, level);

    public static Color32 Transparent => new(0x00FFFFFF);
    public static Color32 Black => new(0, 0, 0);
    public static Color32 White => new(255, 255, 255);
    public static Color32 Red => new(255, 0, 0);
    public static Color32 Green => new(0, 128, 0);
    public static Color32 Blue => new(0, 0, 255);
    public static Color32 Yellow => new(255, 255, 0);
    public static Color32 Cyan => new(0, 255, 255);
    public static Color32 Magenta => new(255, 0, 255);
    public static Color32 Orange => new(255, 165, 0);
    public static Color32 DarkRed => new(139, 0, 0);
    public static Color32 DarkGreen => new(0, 100, 0);
    public static Color32 DarkBlue => new(0, 0, 139);

    /// <summary>A random opaque colour.</summary>
    public static Color32 Random => new(System.Random.Shared.Next(256), System.Random.Shared.Next(256), System.Random.Shared.Next(256));

    public static bool operator ==(Color32 a, Color32 b) => a.Argb == b.Argb;
    public static bool operator !=(Color32 a, Color32 b) => a.Argb != b.Argb;
    public bool Equals(Color32 b) => Argb == b.Argb;
    public override bool Equals(object obj) => obj is Color32 c && Equals(c);
    public override int GetHashCode() => (int)Argb;

    public override string ToString() => "#" + Argb.ToString("X8", CultureInfo.InvariantCulture);
}
