// CAD kernel stand-in. The real program reads third-party CAD files (STEP, IGES, ACIS SAT, Parasolid, the HOOPS
// Exchange formats, TRUMPF GEO, its older .mesh and .3d exports) through a licensed CAD kernel that is not part of
// this repository and is not rebuilt here. These readers keep the callers' shape and read nothing: every load gives
// no model (null), so the callers' own failure path runs ("could not read the file").
namespace Flux;

/// <summary>IGES reader stand-in: no model, no drawing.</summary>
public class IGESReader(string file, Dictionary<string, object> keys)
{
    public string File { get; } = file;
    public Dictionary<string, object> Keys { get; } = keys;
    public Task<Model3> LoadAsync(CancellationToken ct) => Task.FromResult<Model3>(null);
    public Drawing2 Load2D() => null;
}

/// <summary>HOOPS Exchange reader stand-in (STEP, SAT, Parasolid...): reads no format.</summary>
public class HoopsReader(string file, Dictionary<string, object> keys)
{
    public string File { get; } = file;
    public Dictionary<string, object> Keys { get; } = keys;
    public bool OnlyTessellation { get; set; }
    public static bool CanReadFile(string file) => false;
    public Task<Model3> LoadAsync(CancellationToken ct) => Task.FromResult<Model3>(null);
}

/// <summary>GEO (TRUMPF) reader stand-in: no drawing.</summary>
public class GEOReader(string file, Dictionary<string, object> keys)
{
    public string File { get; } = file;
    public Dictionary<string, object> Keys { get; } = keys;
    public Task<Drawing2> LoadAsync(CancellationToken ct) => Task.FromResult<Drawing2>(null);
}

/// <summary>Reader stand-in for the kernel's .mesh export: no model.</summary>
public class MeshReader(string file)
{
    public string File { get; } = file;
    public Model3 MakeModel() => null;
}

/// <summary>Reader stand-in for the kernel's .3d part export: no part.</summary>
public static class M3DReader
{
    public static Task<Part> LoadAsync(string file, CancellationToken ct) => Task.FromResult<Part>(null);
}
