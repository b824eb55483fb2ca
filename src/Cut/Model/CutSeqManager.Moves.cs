namespace Flux
{
    public partial interface IStepCollection
    {
        public partial class CutSeqManager
        {
            /// <summary>What a move of atoms does with their frames (sheet positions)</summary>
            public enum EFrameAction
            {
                /// <summary>The atoms move within their frame</summary>
                Move,
                /// <summary>The atoms leave their frame: they are cut in the target's frame</summary>
                CreateNewFrame,
            }

            /// <summary>The ways the selected atoms may move to stand before the atom now at index to, in frame: none
            /// (empty) when nothing is selected, when the move changes nothing, or when it would cut a contour before a
            /// hole or scrap inside it (a piece falls before its holes are cut); CreateNewFrame when they come from
            /// another frame, else Move.</summary>
            public EFrameAction[] CanMoveSelection(short frame, int to)
            {
                var moved = Atoms.Where(a => a.IsSelected).ToList();
                if (moved.Count == 0 || to < 0 || to > Atoms.Count)
                    return [];
                int before = Atoms.Take(to).Count(a => !a.IsSelected);
                var order = Atoms.Where(a => !a.IsSelected).ToList();
                order.InsertRange(before, moved);
                if (order.SequenceEqual(Atoms) || !InnerFirst(order))
                    return [];
                return moved.All(a => a.NFrame == frame) ? [EFrameAction.Move] : [EFrameAction.CreateNewFrame];
            }

            /// <summary>Is every step cut before the closed contours around it (of the same placement)?</summary>
            static bool InnerFirst(List<CutAtom> order)
            {
                var contours = new Dictionary<CutAtom, Pline>();
                for (int i = 0; i < order.Count; i++)
                {   var a = order[i];
                    if (a.Step is not TraceCut { Contour.IsClosed: true } tc)
                        continue;
                    var c = tc.Contour;
                    foreach (var b in order.Skip(i + 1))
                    {   if (b == a || b.Pcmt != a.Pcmt || b.Step.Toolpaths.Count == 0)
                            continue;
                        if (b.Step is TraceCut btc && (btc.Contour == c || btc.Contour.Area >= c.Area))
                            continue;
                        var pt = b.Step is ScrapCut sc ? sc.Owner.Contour.P1 : b.Step is TraceCut t ? t.Contour.P1 : b.Step.StartPt;
                        if (c.Bound.Contains(pt) && c.Contains(pt, 1e-6) == EContainment.Yes)
                            return false;
                    }
                }
                return true;
            }
        }
    }
}
