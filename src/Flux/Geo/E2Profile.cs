namespace Flux
{
    /// <summary>A sheet-metal profile in a drawing, drawn as its section outline.</summary>
    [Serializable]
    public class E2Profile : Entity2
    {
        public E2Profile(Profile profile) => Profile = profile;

        public Profile Profile { get; private set; }

        public override Bound2 Bound => Profile.Outline.Bound;
        public override double DistTo(Point2 pt) => Profile.Outline.DistTo(pt);
        public override void XForm(Matrix2 xfm) { Profile.XForm(xfm); Redraw(); }
        protected override void CopyDeep() => Profile = Profile.Clone();
    }
}
