namespace Flux
{
    /// <summary>A range of indexes [From, ToExcluding) (of the cut sequence); empty when ToExcluding &lt;= From.</summary>
    public struct NRange
    {
        public int From, ToExcluding;

        public NRange(int from, int toExcluding)
        {
            From = from;
            ToExcluding = toExcluding;
        }

        public static NRange Empty => new(0, 0);
        public readonly bool IsEmpty => ToExcluding <= From;

        /// <summary>The smallest range holding both</summary>
        public readonly NRange Union(NRange b) => IsEmpty ? b : b.IsEmpty ? this : new(Math.Min(From, b.From), Math.Max(ToExcluding, b.ToExcluding));

        public override readonly string ToString() => $"[{From}, {ToExcluding})";
    }
}
