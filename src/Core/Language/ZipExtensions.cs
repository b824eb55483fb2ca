using System.IO.Compression;

namespace Flux;

/// <summary>Reading entries of a zip archive by name ('\' and '/' both separate folders)</summary>
public static class ZipExtensions
{
    /// <summary>A stream reading the named entry; throws FileNotFoundException if there is none</summary>
    public static Stream Open(this ZipArchive zip, string name) =>
        Find(zip, name)?.Open() ?? throw new FileNotFoundException($"No entry '{name}' in the archive", name);

    /// <summary>The bytes of the named entry, or null if there is none</summary>
    public static byte[] GetData(this ZipArchive zip, string name)
    {
        var entry = Find(zip, name);
        if (entry == null) return null;
        using var stm = entry.Open();
        using var mem = new MemoryStream();
        stm.CopyTo(mem);
        return mem.ToArray();
    }

    /// <summary>The picture in the named entry (a bitmap file), or null if there is none or it does not decode</summary>
    public static Figure GetFigure(this ZipArchive zip, string name)
    {
        var data = zip.GetData(name);
        return data == null ? null : Figure.LoadBitmap?.Invoke(new MemoryStream(data));
    }

    static ZipArchiveEntry Find(ZipArchive zip, string name) => zip.GetEntry(name) ?? zip.GetEntry(name.Replace('\\', '/'));
}
