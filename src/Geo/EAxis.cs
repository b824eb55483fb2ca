namespace Geo3D;

/// <summary>One of the three coordinate axes.</summary>
public enum EAxis
{
    X, Y, Z,
    /// <summary>The world Z axis (where no local frame applies, the same as Z).</summary>
    ABS_Z,
}
