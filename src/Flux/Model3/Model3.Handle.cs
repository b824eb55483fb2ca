namespace Flux;

/// <summary>The frame the part is handled by.</summary>
public partial class Model3
{
    /// <summary>The base plane's frame (the world's when the model has no plane)</summary>
    public CoordSystem HandleCS => Baseplane?.HandleCS ?? CoordSystem.World;
    /// <summary>The transform from the world to that frame (the base plane's; identity without a plane)</summary>
    public Matrix3 ToHandleCS => Baseplane?.ToHandleCS ?? Matrix3.Identity;
}
