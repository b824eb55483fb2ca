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

    /// <summary>Writes a document file: a zip of its text (the named entry) and the "Thumbnail" picture that the open
    /// dialogs preview (OpenFileThumbnails)</summary>
    public static void WriteDocument(string file, string entry, Action<TextWriter> write, Figure thumbnail)
    {
        using var zip = new ZipArchive(File.Create(file), ZipArchiveMode.Create);
        using (var w = new StreamWriter(zip.CreateEntry(entry).Open()))
            write(w);
        if (thumbnail != null)
            using (var s = zip.CreateEntry("Thumbnail").Open())
                s.Write(thumbnail.ToBmp());
    }

    /// <summary>Reads the text of a document file written by WriteDocument; default if the file is not one</summary>
    public static T ReadDocument<T>(string file, string entry, Func<TextReader, T> read)
    {
        using var stm = File.OpenRead(file);
        try
        {   using var zip = new ZipArchive(stm, ZipArchiveMode.Read);
            if (Find(zip, entry) is not { } found)
                return default;
            using var r = new StreamReader(found.Open());
            return read(r);
        }
        catch (InvalidDataException) { return default; }
    }

    static ZipArchiveEntry Find(ZipArchive zip, string name) => zip.GetEntry(name) ?? zip.GetEntry(name.Replace('\\', '/'));
}
