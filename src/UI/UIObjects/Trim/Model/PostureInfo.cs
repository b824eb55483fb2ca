namespace Flux;

/// <summary>The older posture API (stance paths and jogger): a posture made from a point and a (swivel, swing) pair.
/// It is a WristPosture, so both APIs set TrimSim.CurrentPosture.</summary>
public class PostureInfo((double Swivel, double Swing) angles, Point3 point, double lie) : WristPosture(point, new WristPose(angles.Swivel, angles.Swing))
{
    public PostureInfo(Point3 point, (double Swivel, double Swing) angles) : this(angles, point, 0) { }

    /// <summary>Where along its path (0..1) the posture stands</summary>
    public double Lie { get; } = lie;

    /// <summary>The postures of the stances, each pose taken on the branch nearest the one before (the first nearest
    /// refSwivel), spread along the path by arc length</summary>
    public static IEnumerable<PostureInfo> CreatePoseContinuousPostureInfos(IEnumerable<Stance> stances, OffsetWristXform wfm, double refSwivel)
    {
        var list = stances.ToList();
        var lies = StancePath.ComputeLies(list.Select(a => a.Point).ToList());
        double swivel = refSwivel;
        for (int i = 0; i < list.Count; i++)
        {
            var (c, s) = wfm.ComputeWristPosture(list[i].Vector, swivel);
            swivel = c;
            yield return new PostureInfo((c, s), list[i].Point, lies[i]);
        }
    }

    /// <summary>The posture at lie, interpolated between the two postures around it (null for no postures)</summary>
    public static PostureInfo GetPostureAtLie(List<PostureInfo> postures, double lie)
    {
        if (postures == null || postures.Count == 0) return null;
        if (lie <= postures[0].Lie) return postures[0];
        for (int i = 1; i < postures.Count; i++)
        {
            PostureInfo a = postures[i - 1], b = postures[i];
            if (lie > b.Lie) continue;
            double t = b.Lie > a.Lie ? (lie - a.Lie) / (b.Lie - a.Lie) : 0;
            var pose = a.Pose.Lerp(b.Pose, t);
            return new PostureInfo((pose.Swivel, pose.Swing), a.Point.Along(t, b.Point), lie);
        }
        return postures[^1];
    }
}
