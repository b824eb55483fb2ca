namespace Flux
{
    /// <summary>A pierce only: at a drawing point, or at the middle of a contour too small to cut (a tiny hole).</summary>
    public class PointCut : LaserStep
    {
        public PointCut(Entity2 entity, CutConfig config) : base(entity, config) { }

        /// <summary>Where the head pierces</summary>
        public Point2 Position => Entity switch {
            E2Point p   => p.Pt,
            _           => Entity.Bound.Midpoint,
        };

        /// <summary>Where the head pierces (as for the other steps)</summary>
        public Point2 Start => Position;

        public override IReadOnlyList<Pline> Toolpaths => [new Pline().Add(Position)];

        public override CutStep Clone() => new PointCut(Entity, Config) { SHDict = SHDict == null ? null : new(SHDict) };
    }
}
