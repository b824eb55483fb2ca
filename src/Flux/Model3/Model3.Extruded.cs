namespace Flux;

public partial class Model3
{
    /// <summary>Is the folded model an extrusion (a profile): it has bends and all of them run parallel, so the part
    /// has at most two sides to fold?</summary>
    public bool IsExtrudedF
    {
        get
        {
            var dirs = Flexes.Select(a => a.Socket.VecX).ToList();
            return dirs.Count > 0 && dirs.All(a => Math.Abs(a.Dot(dirs[0])) > 1 - 1e-6);
        }
    }
}
