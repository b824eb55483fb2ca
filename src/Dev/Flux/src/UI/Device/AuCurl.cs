namespace Flux.Atks;

/// <summary>Reads the "au" data of a figure (Figure.EFmt.au): plines as SVG-style paths (the syntax of the
/// Pline(string) constructor), one per line</summary>
public static class AuCurl
{
    /// <summary>The plines of the stream, as a Pline[]</summary>
    public static object Load(Stream stm)
    {
        using var r = new StreamReader(stm, leaveOpen: true);
        var list = new List<Pline>();
        for (string line; (line = r.ReadLine()) != null;)
            if (!line.IsBlank())
                list.Add(new Pline(line));
        return list.ToArray();
    }
}
