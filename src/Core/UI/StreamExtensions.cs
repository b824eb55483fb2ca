using System.Text;

namespace Flux;

/// <summary>Stream helpers: text lines, length-prefixed strings (messages through a pipe), the file name behind a stream</summary>
public static class StreamExtensions
{
    /// <summary>The text lines of a stream (UTF-8), read to its end; empty for a null stream (a missing file)</summary>
    public static List<string> ReadAllLines(this Stream stm)
    {
        var lines = new List<string>();
        if (stm == null) return lines;
        using var rdr = new StreamReader(stm, Encoding.UTF8);
        for (string line; (line = rdr.ReadLine()) != null;)
            lines.Add(line);
        return lines;
    }

    /// <summary>Writes a string as its UTF-8 byte count (4 bytes, little-endian) followed by the bytes</summary>
    public static void Write(this Stream stm, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text ?? "");
        stm.Write(BitConverter.GetBytes(bytes.Length));
        stm.Write(bytes);
        stm.Flush();
    }

    /// <summary>Reads a string written by Write(string); throws EndOfStreamException if the stream ends first</summary>
    public static string ReadString(this Stream stm)
    {
        var head = new byte[4];
        stm.ReadExactly(head);
        int n = BitConverter.ToInt32(head);
        if (n < 0) throw new InvalidDataException("Negative string length");
        var bytes = new byte[n];
        stm.ReadExactly(bytes);
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>The path of the file a stream reads, or null if it is not a file</summary>
    public static string GetFilename(this Stream stm) => (stm as FileStream)?.Name;
}
