namespace Flux
{
    public partial interface IStepCollection
    {
        /// <summary>The cut sequence of a step collection and its routing: markings and pierces first, then the
        /// contours from the innermost out (a contour after every contour inside it), each level in nearest-neighbour
        /// order from where the head is; the scrap cuts of a hole just before it. Times are in seconds.</summary>
        public partial class CutSeqManager : IEnumerable<CutAtom>
        {
            /// <summary>The sequence of the technology (computed when not ready), as the sequence table edits it: its
            /// atoms and its original traverse time</summary>
            public CutSeqManager(IStepCollection tech) : this(tech, tech.Sequence) { }

            /// <summary>A new sequence of the technology, empty (Compute fills it) or sharing the atoms of from</summary>
            internal CutSeqManager(IStepCollection tech, CutSeqManager from)
            {
                Tech = tech;
                if (from == null)
                    return;
                Atoms = from.Atoms;
                Home = from.Home;
                TraverseTimeOriginal = from.TraverseTimeOriginal;
            }

            public IStepCollection Tech { get; }
            public List<CutAtom> Atoms { get; } = [];
            public int Count => Atoms.Count;

            /// <summary>Where the head is before the first atom</summary>
            public Point2 Home { get; set; } = Point2.Zero;

            public CutAtom this[int i] => Atoms[i];

            public IEnumerator<CutAtom> GetEnumerator() => Atoms.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => Atoms.GetEnumerator();

            /// <summary>Makes an atom a step of the collection, orders them (see the class) and sets the traverses</summary>
            public void Compute()
            {
                Atoms.Clear();
                Atoms.AddRange(Tech.AllSteps.Select(a => new CutAtom(a)));
                Order(null);
                ApplyFinishRules();
            }

            /// <summary>Stops the machine, or travels low, after each contour that a finish rule of the settings asks it for</summary>
            public void ApplyFinishRules()
            {
                var rules = Tech.Config?.SettingsLaserSeq.FinishRules ?? [];
                foreach (var a in Atoms.Where(a => a.Step is TraceCut))
                    switch (FinishRule.ActionFor(rules, ((TraceCut)a.Step).Contour))
                    {   case EAfterCut.MachineStop: a.MachineStop = true; break;
                        case EAfterCut.LowZTravel: a.LowZTravelAfter = true; break;
                    }
            }

            /// <summary>Orders the steps by levels as Compute does, each level along the path the user drew (by where
            /// the pierce points are nearest to it) instead of nearest-neighbour</summary>
            public void ComputeAlong(Pline path)
            {
                Order(path);
                Modified = true;
            }

            /// <summary>Puts the atoms back in the automatic order (keeping their waypoints and stops); true if that
            /// changed the order</summary>
            public bool Reset()
            {
                var old = Atoms.ToList();
                Order(null);
                return !old.SequenceEqual(Atoms);
            }

            /// <summary>The indexes of the atoms routed like atom: steps of the same kind and shape (moved)</summary>
            public IEnumerable<int> GetIdenticalRoutingSituations(CutAtom atom)
                => Atoms.Where(a => a != atom && a.Step.GetType() == atom.Step.GetType()
                                    && (a.Step is not TraceCut tc || tc.SimilarTo((TraceCut)atom.Step, out _)))
                        .Select(a => a.Index);

            void Order(Pline path)
            {
                var atoms = Atoms.ToList();
                var placed = new Dictionary<(Pline, FlatArranger.Placement), Pline>();
                Pline Placed(Pline c, CutAtom a)
                {   if (a.Pcmt == null)
                        return c;
                    if (!placed.TryGetValue((c, a.Pcmt), out var p))
                        placed[(c, a.Pcmt)] = p = c.Xformed(a.Xfm);
                    return p;
                }
                Pline ContourOf(CutAtom a) => a.Step is TraceCut tc ? Placed(tc.Contour, a) : null;
                var closed = atoms.Select(ContourOf).Where(a => a != null && a.IsClosed).Distinct().ToList();
                int Depth(CutAtom a)
                {   var c = ContourOf(a);
                    var pt = c != null ? c.P1 : a.Step is ScrapCut sc ? Placed(sc.Owner.Contour, a).P1 : a.Start;
                    int d = closed.Count(o => o != c && (c == null || o.Area > c.Area) && o.Contains(pt, 1e-6) == EContainment.Yes);
                    return a.Step is ScrapCut ? d + 1 : d;                               // scrap of a hole: inside the hole
                }
                // levels: markings and pierces above everything, then by depth, deepest first
                int top = atoms.Count == 0 ? 0 : atoms.Max(Depth) + 2;
                var levels = atoms.GroupBy(a => a.Step is LaserText ? top + 1 : a.Step is PointCut ? top : Depth(a))
                                  .OrderByDescending(g => g.Key);
                Atoms.Clear();
                var at = Home;
                foreach (var level in levels.ToList())
                {   var left = level.ToList();
                    while (left.Count > 0)
                    {   var next = path != null ? left.OrderBy(a => path.GetLie(a.Start)).First()
                                                : left.OrderBy(a => a.Start.DistTo(at)).First();
                        left.Remove(next);
                        Atoms.Add(next);
                        at = next.End;
                    }
                }
                Renumber();
                TraverseTimeOriginal = TraverseTime;
                Modified = false;
            }

            /// <summary>Sets the traverses again (after waypoints changed)</summary>
            public void Reroute() => Renumber();

            /// <summary>Moves the selected atoms (in their order) to stand before the atom now at atomIndex; with repeat,
            /// also moves each atom routed like the first selected one by the same number of places. targetFrame (if not
            /// -1) becomes their frame. Returns the range of indexes that changed.</summary>
            public NRange MoveSelectionTo(int atomIndex, bool repeat, short targetFrame = -1)
            {
                var moved = Atoms.Where(a => a.IsSelected).ToList();
                if (moved.Count == 0)
                    return NRange.Empty;
                int shift = atomIndex - moved[0].Index;
                var others = repeat ? GetIdenticalRoutingSituations(moved[0]).Select(i => Atoms[i]).Except(moved).ToList() : [];
                var changed = Move(moved, atomIndex);
                foreach (var o in others)
                    changed = changed.Union(Move([o], o.Index + shift + (shift > 0 ? 1 : 0)));
                if (targetFrame >= 0)
                    moved.ForEach(a => a.NFrame = targetFrame);
                Renumber();
                Modified = true;
                return changed;
            }

            NRange Move(List<CutAtom> atoms, int to)
            {
                var order = Atoms.ToList();
                to = Math.Clamp(to, 0, Atoms.Count);
                int before = Atoms.Take(to).Count(a => !atoms.Contains(a));
                Atoms.RemoveAll(atoms.Contains);
                Atoms.InsertRange(before, atoms);
                Renumber();
                int first = Enumerable.Range(0, Atoms.Count).FirstOrDefault(i => Atoms[i] != order[i], Atoms.Count);
                int last = Enumerable.Range(0, Atoms.Count).LastOrDefault(i => Atoms[i] != order[i], -1);
                return first > last ? NRange.Empty : new NRange(first, last + 1);
            }

            /// <summary>Numbers the atoms and chains the traverses from Home (through the waypoints)</summary>
            void Renumber()
            {
                var at = Home;
                for (int i = 0; i < Atoms.Count; i++)
                {   var a = Atoms[i];
                    a.Index = i;
                    a.TraverseFrom = at;
                    a.Previous = i > 0 ? Atoms[i - 1] : null;
                    a.IsFinal = i == Atoms.Count - 1;
                    at = a.End;
                }
            }

            /// <summary>Length of the traverses, including the moves over the wire joints of each step</summary>
            public double TraverseLength => Atoms.Sum(a => a.TraverseLength + InnerTraverse(a.Step));

            /// <summary>Length of the sequence: cuts and traverses</summary>
            public double Length => TraverseLength + Atoms.Sum(a => a.Step.CutLength);

            /// <summary>Traverse time of the sequence as first computed (before the user reordered it)</summary>
            public double TraverseTimeOriginal { get; private set; }

            /// <summary>Set when the user changed the computed order</summary>
            public bool Modified { get; set; }

            /// <summary>Traverse time at the machine's rapid feed (mm/min)</summary>
            public double TraverseTime
            {
                get
                {   var feed = Tech.Config?.Settings.RapidFeed ?? 0;
                    return feed > 0 ? TraverseLength / feed * 60 : 0;
                }
            }

            /// <summary>Time of the pierces and cuts</summary>
            public double CutTime => Atoms.Sum(a => a.Step.CutTime);

            public double TotalTime => TraverseTime + CutTime;

            static double InnerTraverse(CutStep s)
            {
                var p = s.Toolpaths;
                double d = 0;
                for (int i = 1; i < p.Count; i++)
                    d += p[i - 1].P2.DistTo(p[i].P1);
                return d;
            }
        }
    }
}
