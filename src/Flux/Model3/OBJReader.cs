using System.Globalization;

namespace Flux;

/// <summary>Reads the triangle mesh of a Wavefront OBJ file: its vertices ("v x y z") and faces ("f a b c ...",
/// indices from 1 or negative from the end, with optional /texture/normal parts), polygons split into fans.</summary>
public class OBJReader(string file)
{
    /// <summary>Smoothing of the normals across faces; Mesh3 carries no normals, so the mesh read is the same either way.</summary>
    public bool AutoSmooth { get; set; } = true;

    /// <summary>The mesh, or null if the file cannot be read or holds no face.</summary>
    public Task<Mesh3> LoadAsync(CancellationToken ct) => Task.Run(() => Load(ct), ct);

    public Mesh3 Load(CancellationToken ct = default)
    {
        try
        {
            using var r = new StreamReader(file);
            return Read(r, ct);
        }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
        catch (FormatException) { return null; }
    }

    public static Mesh3 Read(TextReader r, CancellationToken ct = default)
    {
        var mesh = new Mesh3();
        var ci = CultureInfo.InvariantCulture;
        string line;
        while ((line = r.ReadLine()) != null)
        {
            ct.ThrowIfCancellationRequested();
            var f = line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 0) continue;
            if (f[0] == "v" && f.Length >= 4)
                mesh.Pts.Add(new Point3(double.Parse(f[1], ci), double.Parse(f[2], ci), double.Parse(f[3], ci)));
            else if (f[0] == "f" && f.Length >= 4)
            {
                var idx = f.Skip(1).Select(a => int.Parse(a.Split('/')[0], ci)).Select(i => i < 0 ? mesh.Pts.Count + i : i - 1).ToList();
                if (idx.Any(i => i < 0 || i >= mesh.Pts.Count)) return null;
                for (int k = 1; k + 1 < idx.Count; k++) mesh.Tris.AddRange([idx[0], idx[k], idx[k + 1]]);
            }
        }
        return mesh.Tris.Count == 0 ? null : mesh;
    }
}
