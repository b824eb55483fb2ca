namespace Flux
{
    /// <summary>A text marked by the laser at a drawing point.</summary>
    public class LaserText : LaserStep
    {
        public LaserText(E2Point entity, CutConfig config) : base(entity, config) { }

        public string Text { get; set; } = "";
        public float FontHeight { get; set; } = 5;
        /// <summary>Angle of the base line (radians)</summary>
        public double Angle { get; set; }

        /// <summary>Where the text starts (the point entity)</summary>
        public Point2 Position
        {
            get => ((E2Point)Entity).Pt;
            set => ((E2Point)Entity).Pt = value;
        }

        /// <summary>Marking is not cutting through</summary>
        public override bool IsMarking => true;

        /// <summary>The box around the text grown by margin, relative to Position (for picking and dragging)</summary>
        public Pline GetBoxPline(double margin)
        {
            var paths = Toolpaths;
            var b = paths.Count > 0 ? new Bound2(paths) : new Bound2(Position, Position);
            return Pline.MakeRectangle(b.InflatedL(margin)).Move(-Position.X, -Position.Y);
        }

        /// <summary>The strokes of the text</summary>
        public override IReadOnlyList<Pline> Toolpaths
            => string.IsNullOrEmpty(Text) ? [] : new E2Text(Text, Position, FontHeight, "", Angle).Plines;

        public override CutStep Clone() => new LaserText((E2Point)Entity, Config) {
            Text = Text, FontHeight = FontHeight, Angle = Angle, SHDict = SHDict == null ? null : new(SHDict) };
    }
}
