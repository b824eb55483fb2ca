namespace Flux
{
    /// <summary>A tolerance setting: how far a value may lie below (Neg, zero or less) and above (Pos) its nominal</summary>
    public struct FTolerance
    {
        public float Neg, Pos;

        public FTolerance(float neg, float pos)
        {
            Neg = neg;
            Pos = pos;
        }

        /// <summary>Does a deviation from the nominal lie within the tolerance?</summary>
        public readonly bool Contains(double deviation) => deviation >= Neg - 1e-9 && deviation <= Pos + 1e-9;

        public override readonly string ToString() => $"{Neg.ToS()} / +{Pos.ToS()}";
    }
}
