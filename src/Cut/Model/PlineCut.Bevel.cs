namespace Flux
{
    public partial class PlineCut
    {
        /// <summary>A change of the chamfer angle at a lie of the contour (from there on, in the contour's own order);
        /// SameCC keeps the transition continuous</summary>
        public record BevelChangePoint(double Lie, float Angle, bool SameCC);

        /// <summary>The changes of the chamfer angle, sorted by lie (null if none)</summary>
        public List<BevelChangePoint> BevelChangePoints { get; private set; }

        public bool HasBevelChangePts => BevelChangePoints is { Count: > 0 };

        /// <summary>Adds a change (replacing one at the same lie)</summary>
        public void AddBevelChangePoint(BevelChangePoint bcp)
        {
            BevelChangePoints ??= [];
            BevelChangePoints.RemoveAll(a => a.Lie.EQ(bcp.Lie, 1e-6));
            BevelChangePoints.Add(bcp);
            BevelChangePoints.Sort((a, b) => a.Lie.CompareTo(b.Lie));
            UserModified = true;
        }

        public void RemoveBevelChangePoint(float lie)
        {
            if (BevelChangePoints != null && BevelChangePoints.RemoveAll(a => a.Lie.EQ(lie, 1e-4)) > 0 && BevelChangePoints.Count == 0)
                BevelChangePoints = null;
        }

        /// <summary>The chamfer angle at lie: that of the last change before it; before the first change on a closed
        /// contour, that of the last change (it runs round); else the cut's own (0 if square)</summary>
        public float GetBevelChangeAngleAt(double lie)
        {
            float own = BD?.IsBevel == true ? BD.SignedAngle : 0;
            if (!HasBevelChangePts)
                return own;
            var last = BevelChangePoints.LastOrDefault(a => a.Lie <= lie + 1e-9);
            if (last == null && Contour.IsClosed)
                last = BevelChangePoints[^1];
            return last?.Angle ?? own;
        }
    }
}
