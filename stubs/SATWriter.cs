// ACIS SAT writer stand-in. The real program writes ACIS SAT solids through the licensed CAD kernel that is not part
// of this repository and is not rebuilt here (see CadImport.cs). This writer keeps the callers' shape and writes only
// the SAT header with no bodies in it: nothing useful to another CAD program.
namespace Flux;

/// <summary>SAT writer stand-in: writes an empty ACIS file (header only) for the surfaces given.</summary>
public class SATWriter(List<Surface> surfaces)
{
    public List<Surface> Surfaces { get; } = surfaces;

    public void Write(TextWriter w)
    {
        w.WriteLine("700 0 0 0");
        w.WriteLine("@5 Flux @4 ACIS @24 Thu Jan 01 00:00:00 1970");
        w.WriteLine("1 9.9999999999999995e-07 1e-10");
        w.WriteLine("End-of-ACIS-data");
    }
}
