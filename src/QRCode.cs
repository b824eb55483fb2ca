using QRCoder;

namespace Flux;

/// <summary>A QR code: the dark modules of an encoded text, quiet zone included (encoding by QRCoder)</summary>
public class QRCode
{
    /// <summary>Error correction level</summary>
    public enum ECC { L, M, Q, H }

    QRCode(bool[,] data) => Data = data;

    /// <summary>The modules, [x, y], true where dark</summary>
    public bool[,] Data { get; }

    /// <summary>Encodes a text at the given error correction level</summary>
    public static QRCode Encode(string text, ECC ecc)
    {
        using var gen = new QRCodeGenerator();
        using var code = gen.CreateQrCode(text, (QRCodeGenerator.ECCLevel)ecc);
        var rows = code.ModuleMatrix;
        var data = new bool[rows.Count, rows.Count];
        for (int y = 0; y < rows.Count; y++)
            for (int x = 0; x < rows.Count; x++) data[x, y] = rows[y][x];
        return new QRCode(data);
    }
}
