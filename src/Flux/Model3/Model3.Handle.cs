namespace Flux;

/// <summary>The frame the part is handled by.</summary>
public partial class Model3
{
    /// <summary>The base plane's frame (the world's when the model has no plane)</summary>
    public CoordSystem HandleCS => Baseplane?.HandleCS ?? CoordSystem.World;
}
