namespace Flux;

/// <summary>A peg on a trim contour where the user tilts the nozzle: the frame at its place (Z the contour's attitude,
/// X the direction of travel), the tilt angle and the direction (in the frame's XY plane, from X) it tilts towards.</summary>
public class StancePeg
{
    public StancePeg(TrimContourCAM contour, double lie)
    {
        Contour = contour;
        Lie = lie;
    }

    public TrimContourCAM Contour { get; }
    public double Lie { get; }

    /// <summary>The untilted frame at the peg (in the contour's mounted coordinates, as mounted now)</summary>
    public CoordSystem CS
    {
        get
        {
            var path = Contour.CreateBasePath();
            var st = path.ComputeStanceAtLie(Lie);
            var tan = path.ComputeTangentAtLie(Lie);
            var x = tan - st.Vector * tan.Dot(st.Vector);
            if (x.IsZero) x = Math.Abs(st.Vector.X) < 0.9 ? Vector3.XAxis * st.Vector * st.Vector : Vector3.YAxis * st.Vector * st.Vector;
            return new CoordSystem(st.Point, x.Normalized(), st.Vector * x.Normalized());
        }
    }

    /// <summary>The tilt, kept within ±TrimTech.MaxStanceTilt</summary>
    public double Tilt
    {
        get => mTilt;
        set { mTilt = Math.Clamp(value, -TrimTech.MaxStanceTilt, TrimTech.MaxStanceTilt); Contour.Tech.ToolpathDirty(); }
    }

    /// <summary>The direction of the tilt in the frame's XY plane (0: along the travel)</summary>
    public double TiltDir
    {
        get => mTiltDir;
        set { mTiltDir = value; Contour.Tech.ToolpathDirty(); }
    }

    /// <summary>The stance at the peg with its tilt applied</summary>
    public Stance ReconstructStance()
    {
        var cs = CS;
        var dir = cs.VecX * Math.Cos(mTiltDir) + cs.VecY * Math.Sin(mTiltDir);
        return new Stance(cs.Org, cs.VecZ * Math.Cos(mTilt) + dir * Math.Sin(mTilt));
    }

    double mTilt, mTiltDir;
}
