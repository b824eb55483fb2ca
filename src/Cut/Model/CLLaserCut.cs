namespace Flux
{
    /// <summary>A cut of a common-line group (CLGroup): an edge shared by two parts cut once for both, or the outline
    /// of an island of parts.</summary>
    public class CLLaserCut : PlineCut
    {
        public enum EType
        {
            /// <summary>An edge two parts share</summary>
            CommonLine,
            /// <summary>The outline around parts joined by common lines</summary>
            Island,
        }

        public CLLaserCut(E2Pline entity, CutConfig config, EType type) : base(entity, config) => Type = type;

        public EType Type { get; }

        public override CutStep Clone()
        {
            var c = new CLLaserCut(EntityPline, Config, Type) {
                CCId = CCId, StartsOnSheetEdge = StartsOnSheetEdge, EndsOnSheetEdge = EndsOnSheetEdge, EndJoint = EndJoint,
                FixedApproachLie = FixedApproachLie, Reversed = Reversed, SHDict = SHDict == null ? null : new(SHDict),
            };
            c.Wirejoints.AddRange(Wirejoints);
            return c;
        }
    }
}
