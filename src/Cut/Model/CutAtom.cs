namespace Flux
{
    /// <summary>One item of the cut sequence: a step, the traverse that reaches it from the previous atom (through the
    /// waypoints the user set) and what the machine does after it.</summary>
    public partial class CutAtom
    {
        /// <summary>An atom of the step; a step placed on a sheet (PlacedStep) gives its technology's step and placement</summary>
        public CutAtom(CutStep step)
        {
            if (step is PlacedStep ps)
            {   Step = ps.Step;
                Pcmt = ps.Pcmt;
            }
            else
                Step = step;
        }

        /// <summary>The step, in the coordinates of its technology</summary>
        public CutStep Step { get; }
        /// <summary>The placement of the part on the sheet the step is cut in (null when the sequence is the part's own)</summary>
        public FlatArranger.Placement Pcmt { get; }
        /// <summary>From the step's coordinates to the sequence's (the placement; identity in a part's own sequence)</summary>
        public Matrix2 Xfm => Pcmt?.Xfm ?? Matrix2.Identity;
        public Matrix2 InvXfm => Pcmt?.InvXfm ?? Matrix2.Identity;
        /// <summary>The step with its placement</summary>
        public CutEntity Entity => mEntity ??= new CutEntity(this);
        CutEntity mEntity;

        /// <summary>The paths of the step as cut (moved by the placement)</summary>
        public IReadOnlyList<Pline> Toolpaths => Pcmt == null ? Step.Toolpaths : Step.Toolpaths.Select(a => a.Xformed(Xfm)).ToList();
        /// <summary>Position in the sequence (0 first)</summary>
        public int Index { get; internal set; }
        /// <summary>The number shown for it (Index + 1 unless set)</summary>
        public string Label
        {
            get => mLabel ?? (Index + 1).ToString();
            set => mLabel = value;
        }
        string mLabel;
        /// <summary>The frame (sheet position) it is cut in; 0 when the sheet is not moved</summary>
        public short NFrame { get; set; }

        /// <summary>Pierce point and end point of the step</summary>
        public Point2 Start => Placed(Step.StartPt);
        public Point2 End => Placed(Step.EndPt);

        Point2 Placed(Point2 p) => Pcmt == null || p.IsNil ? p : p * Xfm;

        /// <summary>Where the head comes from (end of the previous atom, or the start point)</summary>
        public Point2 TraverseFrom { get; internal set; }
        /// <summary>Points the traverse after this atom passes through on its way to the next (null: straight)</summary>
        public Point2f[] Waypoints { get; set; }

        /// <summary>The waypoints of the traverse to this atom (those of the atom before it, as they are now)</summary>
        public Point2f[] TraverseVia => Previous?.Waypoints;
        internal CutAtom Previous { get; set; }

        /// <summary>The traverse to this atom's pierce point: from TraverseFrom through the waypoints</summary>
        public IEnumerable<Point2> TraversePath => [TraverseFrom, .. (TraverseVia ?? []).Select(a => (Point2)a), Start];

        /// <summary>No approach to the atom to show or edit: the head is already at its pierce point (no traverse)</summary>
        public bool SuppressApproach => TraverseVia == null && TraverseFrom.EQ(Start, GeoTol.Eps);

        /// <summary>Length of the traverse</summary>
        public double TraverseLength
        {
            get
            {   double d = 0;
                Point2? prev = null;
                foreach (var p in TraversePath)
                {   if (prev is Point2 q) d += q.DistTo(p);
                    prev = p;
                }
                return d;
            }
        }

        /// <summary>Is the step a hole or a pierce inside the part (cut before the contour around it)?</summary>
        public bool IsInner => Step is not TraceCut tc || tc.IsInner;
        /// <summary>Is it a pierce without cut?</summary>
        public bool PierceOnly => Step is PointCut;
        /// <summary>Is it the last atom of the sequence?</summary>
        public bool IsFinal { get; internal set; }

        public bool IsSelected { get; set; }

        /// <summary>Stop the machine after the atom (M00)</summary>
        public bool MachineStop { get; set; }
        /// <summary>Traverse after the atom at cutting height instead of lifting the head</summary>
        public bool LowZTravelAfter { get; set; }
        /// <summary>Do not cut this atom back and forth with the next</summary>
        public bool PingPongOff { get; set; }
        /// <summary>Height of the head over the sheet on the traverse after the atom (0: the machine's)</summary>
        public float SafeTraverseHeight { get; set; }

        /// <summary>The warnings about the atom, one a line (null if none): a pierce on the part (checked by
        /// onPart, which tells whether the pierce point lies on material that stays)</summary>
        public string GetWarnings(Func<CutAtom, bool> onPart)
        {
            var list = new List<string>();
            if (onPart != null && onPart(this))
                list.Add("The pierce point lies on the part.");
            if (Step is TraceCut tc && tc.IsTinyContour)
                list.Add("The contour is too small for a full lead-in.");
            return list.Count == 0 ? null : string.Join("\n", list);
        }

        public override string ToString() => $"{Label}: {Step.GetType().Name}";
    }
}
