namespace Flux
{
    /// <summary>The cut of a drawing polyline: a closed contour (part outline or hole) or an open line.</summary>
    public partial class PlineCut : LaserPathCut
    {
        public PlineCut(E2Pline entity, CutConfig config) : base(entity, config) { }

        /// <summary>A change of the cutting condition at a lie of the contour: from there on (in cutting direction) the
        /// contour is cut with the condition CCId</summary>
        public record CCChange(double Lie, int CCId);

        /// <summary>The changes of condition along the contour</summary>
        public System.Collections.Immutable.ImmutableArray<CCChange> CCChanges { get; private set; } = [];

        /// <summary>Adds a change (replacing one at the same lie)</summary>
        public void AddCCChange(CCChange change)
        {
            CCChanges = [.. CCChanges.Where(a => !a.Lie.EQ(change.Lie, 1e-6)), change];
            UserModified = true;
        }

        public void RemoveCCChange(float lie) => CCChanges = [.. CCChanges.Where(a => !a.Lie.EQ(lie, 1e-4))];

        /// <summary>The id of the condition cutting the contour at lie: that of the last change met before it going from
        /// the start in cutting direction, else the cut's own</summary>
        public int GetCCAt(double lie)
        {
            int own = CC?.Id ?? CCId;
            double at = Along(lie);
            var last = CCChanges.Where(a => Along(a.Lie) <= at + 1e-9).OrderBy(a => Along(a.Lie)).LastOrDefault();
            return last?.CCId ?? own;
        }

        /// <summary>How far from the start lie, in cutting direction, a lie of the contour is (in lies)</summary>
        double Along(double lie)
        {
            int n = Contour.Count;
            double d = Reversed ? StartLie - lie : lie - StartLie;
            return Contour.IsClosed ? ((d % n) + n) % n : Math.Abs(d);
        }

        /// <summary>The cut that breaks the slug of this hole into pieces (null if none)</summary>
        public ScrapCut Scrap { get; set; }

        /// <summary>The kind of wire joints of the contour</summary>
        public Sheaf.EMicrojointType MJType
        {
            get => new CutCAMSettings(this).MicrojointType;
            set => new CutCAMSettings(this).MicrojointType = value;
        }

        public override CutStep Clone()
        {
            var c = new PlineCut(EntityPline, Config) {
                CCId = CCId, StartsOnSheetEdge = StartsOnSheetEdge, EndsOnSheetEdge = EndsOnSheetEdge, EndJoint = EndJoint,
                FixedApproachLie = FixedApproachLie, Reversed = Reversed, SHDict = SHDict == null ? null : new(SHDict),
            };
            c.Wirejoints.AddRange(Wirejoints);
            c.CCChanges = CCChanges;
            c.CornerOverrules = CornerOverrules == null ? null : new(CornerOverrules);
            c.BD = BD?.Clone();
            c.BevelChangePoints = BevelChangePoints == null ? null : [.. BevelChangePoints];
            return c;
        }
    }
}
