namespace Flux;

/// <summary>The two rotary axes of the trim machine's offset wrist: swivel (about the vertical C axis) and swing
/// (about the swivel-turned X axis, 0 when the nozzle is vertical). Each attitude off vertical has two poses: (c, s)
/// and (c + π, -s).</summary>
public readonly struct WristPose(double swivel, double swing)
{
    public double Swivel { get; } = swivel;
    public double Swing { get; } = swing;

    /// <summary>True when the nozzle is vertical (the swivel then does not change the attitude)</summary>
    public bool IsAbsVertical => Math.Abs(Swing) < VerticalTol;

    /// <summary>The same attitude with the swing not negative and the swivel in (-π, π]</summary>
    public WristPose NormalizedPose()
        => Swing < 0 ? new(TrimUtil.NormalizedSwivel(Swivel + Math.PI), -Swing) : new(TrimUtil.NormalizedSwivel(Swivel), Swing);

    /// <summary>The other pose giving the same attitude (swivel turned half a turn, swing negated), normalized swivel</summary>
    public WristPose AltNormalizedPose() => new(TrimUtil.NormalizedSwivel(Swivel + Math.PI), -Swing);

    /// <summary>The vertical pose keeping the swivel</summary>
    public WristPose Verticalized() => new(Swivel, 0);

    /// <summary>The pose a fraction t of the way to b (the swivel along its shorter turn)</summary>
    public WristPose Lerp(WristPose b, double t)
    {
        double dc = TrimUtil.NormalizedSwivel(b.Swivel - Swivel);
        return new(Swivel + dc * t, Swing + (b.Swing - Swing) * t);
    }

    public override string ToString() => $"C {Swivel.R2D():0.##}° B {Swing.R2D():0.##}°";

    const double VerticalTol = 1e-6;
}
