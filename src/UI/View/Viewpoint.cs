namespace Flux;

/// <summary>
/// The direction a 3D scene is seen from, in degrees: <see cref="Tilt"/> is the angle between the world Z axis and
/// the direction to the eye (0: from above, 90: from the side, 180: from below); <see cref="Azimuth"/> turns the
/// eye about Z (0: the side view looks along +Y).
/// </summary>
public readonly record struct Viewpoint(double Azimuth, double Tilt)
{
    /// <summary>Straight down the Z axis, X to the right.</summary>
    public static readonly Viewpoint Top = new(0, 0);

    /// <summary>Seen along (1, -1, 1).</summary>
    public static readonly Viewpoint Isometric = new(45, 54.735610317245346);

    /// <summary>Screen-right and screen-up as world directions.</summary>
    public (Vector3 X, Vector3 Y) Axes
    {
        get
        {
            double a = Azimuth * Math.PI / 180, t = Tilt * Math.PI / 180;
            double ca = Math.Cos(a), sa = Math.Sin(a), ct = Math.Cos(t), st = Math.Sin(t);
            // Rz(azimuth) * Rx(tilt) applied to the view's X and Y axes.
            return (new Vector3(ca, sa, 0), new Vector3(-sa * ct, ca * ct, st));
        }
    }
}
