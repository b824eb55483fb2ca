namespace Flux
{
    /// <summary>A set of cutting steps with their configuration and cut sequence: the cutting technology of a part
    /// (FlatTech) or of a nested sheet.</summary>
    public partial interface IStepCollection : INotifyPropChanged
    {
        CutConfig Config { get; }
        /// <summary>The extent of the drawing and the steps</summary>
        Bound2 Bound { get; }
        /// <summary>The polylines of the drawing that are cut (on geometry layers, with at least one segment)</summary>
        IEnumerable<E2Pline> ToolableEntities => Dwg.E2PlinesStd.Where(a => a.Pline.Count > 0);
        bool IsSequenceReady { get; }
        Drawing2 Dwg { get; }
        IEnumerable<CutStep> AllSteps { get; }
        /// <summary>The cut sequence (computed when first asked after a change)</summary>
        CutSeqManager Sequence { get; }
        /// <summary>How the cutting view shows the technology</summary>
        CutDisplaySettings DisplaySettings { get; }

        void Add(CutStep step);
        void Remove(CutStep step);

        /// <summary>The steps that work on the entity</summary>
        IEnumerable<CutStep> GetAllStepsOf(Entity2 entity) => AllSteps.Where(a => a.Entity == entity);

        /// <summary>Remakes the paths of the steps on the entity after it or its tooling changed</summary>
        void RedoStepChain(E2Pline entity);

        /// <summary>The steps changed: the sequence is made again when next asked</summary>
        void SequenceDirty();

        #region Tooling of an entity
        bool HasSteps(Entity2 entity) => AllSteps.Any(a => a.Entity == entity);

        /// <summary>Removes the steps of the entity</summary>
        void ClearStepsOf(Entity2 entity)
        {
            foreach (var s in GetAllStepsOf(entity).ToList())
                Remove(s);
        }

        bool HasWirejoints(E2Pline entity) => GetAllStepsOf(entity).OfType<TraceCut>().Any(a => a.IsWirejointed);

        /// <summary>One wire joint more (or, with reduce, one less) on each closed contour cut of the entity, spread
        /// evenly again; returns the cuts changed</summary>
        List<PlineCut> IncreaseWirejoints(E2Pline entity, bool reduce)
        {
            var cuts = GetAllStepsOf(entity).OfType<PlineCut>().Where(a => a.Contour.IsClosed).ToList();
            foreach (var cut in cuts)
                SpreadWirejoints(cut, Math.Max(0, cut.Wirejoints.Count + (reduce ? -1 : 1)));
            SequenceDirty();
            return cuts;
        }

        void RemoveWirejoints(E2Pline entity)
        {
            foreach (var cut in GetAllStepsOf(entity).OfType<TraceCut>())
            {   cut.Wirejoints.Clear();
                cut.EndJoint = false;
                cut.Dirty();
            }
            SequenceDirty();
        }

        /// <summary>Adds scrap cuts to the hole of the entity (when force whatever its size, else only when it is larger
        /// than the scrap grid); returns them (those it had already if any), or null if none were made</summary>
        ScrapCut Scrap(E2Pline entity, bool force)
        {
            var cut = GetAllStepsOf(entity).OfType<PlineCut>().FirstOrDefault(a => a.IsInner);
            if (cut == null || cut.Scrap != null)
                return cut?.Scrap;
            var grid = new SkeletonSettings(cut).ScrapGridSize;
            var b = cut.Contour.Bound;
            if (!force && (grid <= 0 || Math.Max(b.Width, b.Height) <= grid))
                return null;
            var scrap = new ScrapCut(cut);
            if (scrap.Paths.Count == 0)
                return null;
            cut.Scrap = scrap;
            Add(scrap);
            return scrap;
        }

        bool IsScrapped(E2Pline entity) => GetAllStepsOf(entity).OfType<PlineCut>().Any(a => a.Scrap != null);

        void Unscrap(E2Pline entity)
        {
            foreach (var cut in GetAllStepsOf(entity).OfType<PlineCut>().Where(a => a.Scrap != null).ToList())
            {   var scrap = cut.Scrap;
                cut.Scrap = null;
                Remove(scrap);
            }
        }

        /// <summary>Is the entity cut by a step the user set up (auto-tooling and copying leave it alone)?</summary>
        bool IsMarkedAsCovered(E2Pline entity) => GetAllStepsOf(entity).Any(a => a.UserModified);

        /// <summary>Moves the start (lead-in) of a contour cut to the lie; the cut then keeps it</summary>
        void MoveApproach(TraceCut cut, double lie)
        {
            cut.FixedApproachLie = (float)lie;
            cut.UserModified = true;
            SequenceDirty();
        }

        /// <summary>Orders the sequence along a path the user drew (see CutSeqManager.ComputeAlong)</summary>
        void RecomputeSeqWithPath(Pline path)
        {
            Sequence.ComputeAlong(path);
            PFire(EProp.Sequence);
        }

        /// <summary>Puts n wire joints on the contour of cut at equal distances, the first half a distance from the start</summary>
        static void SpreadWirejoints(TraceCut cut, int n)
        {
            var c = cut.Contour;
            double len = c.Perimeter, start = LengthAtLie(c, cut.StartLie);
            cut.Wirejoints.Clear();
            for (int i = 0; i < n; i++)
                cut.Wirejoints.Add(LieAtLength(c, start + len * (i + 0.5) / n));
            cut.Dirty();
        }

        static double LengthAtLie(Pline c, double lie)
        {
            int i = (int)Math.Floor(lie);
            return c.Segs.Take(i).Sum(s => s.Length) + (i < c.Count ? c[i].Length * (lie - i) : 0);
        }

        static double LieAtLength(Pline c, double len)
        {
            double total = c.Perimeter;
            if (total <= 0)
                return 0;
            len = ((len % total) + total) % total;
            for (int i = 0; i < c.Count; i++)
            {   var l = c[i].Length;
                if (len <= l)
                    return i + (l > 0 ? len / l : 0);
                len -= l;
            }
            return c.Count;
        }
        #endregion
    }
}
