namespace Flux
{
    public partial class PlineCut
    {
        /// <summary>The corners whose treatment the user set, by node (null if none)</summary>
        public Dictionary<int, CornerTreatmentOverride> CornerOverrules { get; private set; }

        /// <summary>Sets the user's treatment of a corner (replacing one set before)</summary>
        public void AddCornerData(CornerTreatmentOverride ovr)
        {
            (CornerOverrules ??= [])[ovr.Node] = ovr;
            UserModified = true;
        }

        /// <summary>Gives the corner back to the automatic treatment</summary>
        public void RemoveCornerOverride(int node)
        {
            if (CornerOverrules != null && CornerOverrules.Remove(node) && CornerOverrules.Count == 0)
                CornerOverrules = null;
        }

        /// <summary>The corner at node: the user's treatment if set, else the rounding from the settings; null if the
        /// node is no sharp corner (turn below NoCornerProcAngle)</summary>
        public CornerData GetCorner(int node)
        {
            if (CornerOverrules != null && CornerOverrules.TryGetValue(node, out var ovr))
                return ovr.ToCornerData();
            var s = Settings;
            return CornerData.GetCornerRounding(Contour, node, s.CornerRoundingRadius, s.CornerRoundingTolerance, s.NoCornerProcAngle.D2R());
        }

        /// <summary>The sharp corners of the contour</summary>
        public IEnumerable<CornerData> Corners
        {
            get
            {   int n = Contour.IsClosed ? Contour.Count : Contour.Count + 1;
                for (int i = 0; i < n; i++)
                    if (GetCorner(i) is { } cd)
                        yield return cd;
            }
        }
    }
}
