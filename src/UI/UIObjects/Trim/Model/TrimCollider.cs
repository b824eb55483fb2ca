namespace Flux;

/// <summary>The plainest collision test of the wrist: its machine point and swing pivot must stay out of the box of the
/// mounted part (and of the fixture under it).</summary>
public class TrimCollider(TrimTech tech)
{
    public bool Collides(WristPosture posture)
    {
        var box = tech.MountedBound;
        if (box.IsEmpty) return false;
        if (tech.Fixture is { } f) box.Union(f.MountBound with { ZMin = f.MountBound.ZMin - f.MountOffset });
        var w = tech.TrimMachine.OffsetWristXform;
        var m = w.MachinePoint(posture.Point, posture.Pose);
        return box.Contains(m) || box.Contains(w.SwingPivot(m, posture.Pose));
    }
}
