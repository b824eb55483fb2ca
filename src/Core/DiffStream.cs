namespace Flux
{
    /// <summary>Bytes kept as the difference from an earlier DiffStream (undo snapshots of a document's saved form):
    /// the length of the part shared at the start, of the part shared at the end, and the bytes between. Every
    /// FullEvery-th link of a chain keeps its bytes whole, so Data never walks a long chain.</summary>
    public sealed class DiffStream
    {
        const int FullEvery = 16;

        DiffStream(DiffStream basis, int head, int tail, byte[] middle, int depth)
            => (mBasis, mHead, mTail, mMiddle, mDepth) = (basis, head, tail, middle, depth);

        public static readonly DiffStream Empty = new(null, 0, 0, [], 0);

        /// <summary>The data kept as its difference from basis</summary>
        public static DiffStream Create(byte[] data, DiffStream basis)
        {
            basis ??= Empty;
            if (basis.mDepth + 1 >= FullEvery)
                return new DiffStream(null, 0, 0, data, 0);
            var old = basis.Data;
            int head = 0, max = Math.Min(old.Length, data.Length);
            while (head < max && old[head] == data[head]) head++;
            int tail = 0;
            while (tail < max - head && old[^(tail + 1)] == data[^(tail + 1)]) tail++;
            return new DiffStream(basis, head, tail, data[head..(data.Length - tail)], basis.mDepth + 1);
        }

        /// <summary>The bytes (rebuilt from the chain)</summary>
        public byte[] Data
        {
            get
            {   if (mBasis == null)
                    return mMiddle;
                var old = mBasis.Data;
                var res = new byte[mHead + mMiddle.Length + mTail];
                Array.Copy(old, 0, res, 0, mHead);
                Array.Copy(mMiddle, 0, res, mHead, mMiddle.Length);
                Array.Copy(old, old.Length - mTail, res, mHead + mMiddle.Length, mTail);
                return res;
            }
        }

        readonly DiffStream mBasis;
        readonly int mHead, mTail, mDepth;
        readonly byte[] mMiddle;
    }
}
