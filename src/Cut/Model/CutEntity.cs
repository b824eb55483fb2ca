namespace Flux
{
    /// <summary>What an atom of the sequence cuts: its step with the placement of the part on the sheet, and how the
    /// piece it cuts free behaves on the machine table (the slat pitch taken as the scrap grid size).</summary>
    public class CutEntity
    {
        /// <summary>How the piece cut out by the atom lies once it is free</summary>
        public enum EFreedomStates
        {
            /// <summary>The atom cuts nothing free (open cut, wire joints, marking)</summary>
            None,
            /// <summary>The piece hangs by a single wire joint</summary>
            Dangling,
            /// <summary>The piece rests flat on several slats</summary>
            FreeOnSlats,
            /// <summary>The piece is smaller than the slat pitch and falls through</summary>
            SlidingOutOnSlats,
            /// <summary>The piece rests on a single slat and may tip, then drops through</summary>
            TiltingPartCanDrop,
            /// <summary>The piece rests on a single slat and may tip, but is too large to drop: it can stick up</summary>
            TiltingPartCannotDrop,
        }

        public CutEntity(CutAtom atom)
        {
            Step = atom.Step;
            Pcmt = atom.Pcmt;
        }

        /// <summary>The step, in the coordinates of its technology</summary>
        public CutStep Step { get; }
        /// <summary>The placement on the sheet (null in the part's own sequence)</summary>
        public FlatArranger.Placement Pcmt { get; }
        /// <summary>The technology of the placement (null in the part's own sequence)</summary>
        public IStepCollection Tech => Pcmt?.Tech;
        /// <summary>The drawing entity cut</summary>
        public Entity2 DwgEntity => Step.Entity;
        /// <summary>The view model showing the entity, set by whoever draws it</summary>
        public object VModel { get; set; }

        /// <summary>Does the step cut a closed contour all round (no wire joints), freeing the piece inside?</summary>
        public bool IsCutFree => Step is TraceCut { Contour.IsClosed: true } tc && !tc.IsMarking && !tc.IsWirejointed;

        /// <summary>How the freed piece lies (see EFreedomStates): from its size against the slat pitch p: smaller than
        /// p both ways it falls through; at least 2p both ways it rests on slats; in between it rests on one slat and
        /// can tip, and drops if its narrow side is under p.</summary>
        public EFreedomStates FreedomState
        {
            get
            {   if (Step is not TraceCut { Contour.IsClosed: true } tc || tc.IsMarking)
                    return EFreedomStates.None;
                if (!IsCutFree)
                    return tc.Wirejoints.Count + (tc.EndJoint ? 1 : 0) == 1 ? EFreedomStates.Dangling : EFreedomStates.None;
                double pitch = new SkeletonSettings(Step).ScrapGridSize;
                var b = tc.Contour.Bound;
                double small = Math.Min(b.Width, b.Height), large = Math.Max(b.Width, b.Height);
                if (pitch <= 0 || small >= 2 * pitch)
                    return EFreedomStates.FreeOnSlats;
                if (large < pitch)
                    return EFreedomStates.SlidingOutOnSlats;
                return small < pitch ? EFreedomStates.TiltingPartCanDrop : EFreedomStates.TiltingPartCannotDrop;
            }
        }
    }
}
