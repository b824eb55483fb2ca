namespace ixtador.Static
{
    /// <summary>Joins open plines end to end into closed outlines (the Alt-click of the join tool).</summary>
    public static class PlineStitcher
    {
        /// <summary>Chains the open plines of <paramref name="plines"/> whose ends lie within <paramref name="maxGap"/>
        /// (ends within <paramref name="tol"/> are joined exactly, larger gaps bridged by a line) and keeps the chains
        /// that close. <paramref name="stitched"/> gets the closed outlines (null if none), <paramref name="used"/> the
        /// indices of the plines they were made from.</summary>
        public static void Stitch(List<Pline> plines, double maxGap, double tol, out List<Pline> stitched, out List<int> used)
        {
            stitched = null;
            used = [];
            var free = Enumerable.Range(0, plines.Count).Where(i => plines[i].IsOpen && plines[i].Count > 0).ToHashSet();
            while (free.Count > 0)
            {
                int first = free.Min();
                free.Remove(first);
                var chain = plines[first].Clone();
                var members = new List<int> { first };
                while (true)
                {
                    // The free pline with an end nearest to the chain's end.
                    int best = -1; bool flip = false; double bestDist = double.MaxValue;
                    foreach (int i in free)
                    {
                        double d1 = chain.P2.DistTo(plines[i].P1), d2 = chain.P2.DistTo(plines[i].P2);
                        if (d1 < bestDist) (best, flip, bestDist) = (i, false, d1);
                        if (d2 < bestDist) (best, flip, bestDist) = (i, true, d2);
                    }
                    double closeGap = chain.P2.DistTo(chain.P1);
                    if ((members.Count > 1 || chain.Count > 2) && closeGap <= maxGap && closeGap <= bestDist)
                    {
                        if (closeGap > tol) chain.Add(chain.P1);
                        chain.Close();
                        stitched ??= [];
                        stitched.Add(chain);
                        used.AddRange(members);
                        break;
                    }
                    if (best < 0 || bestDist > maxGap)
                        break;
                    var next = plines[best].Clone();
                    if (flip) next.Reverse();
                    chain.TryAppend(next, maxGap, tol);
                    free.Remove(best);
                    members.Add(best);
                }
            }
        }
    }
}
