namespace Flux;

/// <summary>How a 3D object is shown, from invisible to fully shaded.</summary>
public enum EShading
{
    Edge, Skeleton, Curve, Face,
    Off, Mask, RawB, Flat, Realistic, Unshaded, Wire
}
