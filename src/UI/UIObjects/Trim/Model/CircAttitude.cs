namespace Flux;

/// <summary>The attitudes of a round contour tilted laterally all round (a frustum): each stance is put on the circle of
/// the frame cs with the given radius, and its attitude is the circle's axis leant by tilt about the circle's tangent.
/// The tilt is the same all round, so the lie it was set at does not change it.</summary>
public class CircAttitude
{
    public CircAttitude(CoordSystem cs, double radius, double tilt, double lie)
        => (this.cs, this.radius, this.tilt) = (cs, radius, tilt);

    /// <summary>The stance path of the stances so placed and tilted</summary>
    public StancePath QCreate(IEnumerable<Stance> stances)
        => new(stances.Select(Place));

    Stance Place(Stance st)
    {
        var v = st.Point - cs.Org;
        double h = v.Dot(cs.VecZ);
        var radial = v - cs.VecZ * h;
        radial = radial.IsZero ? cs.VecX : radial.Normalized();
        var tangent = cs.VecZ * radial;
        var pt = cs.Org + cs.VecZ * h + radial * radius;
        return new Stance(pt, cs.VecZ * Matrix3.Rotation(tangent, tilt));
    }

    readonly CoordSystem cs;
    readonly double radius, tilt;
}
