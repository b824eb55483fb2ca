/*
 * Performs rectangle selection of 2D entities. Window selection also builds a partial selection of
 * polyline nodes and segments, each stored as a new E2Point or E2Pline key mapped to its parent
 * polyline. A previous partial selection passed to the constructor is merged in, segments whose
 * two end nodes are both chosen are added, and any polyline with all of its nodes chosen is
 * selected whole.
 */
using System.Linq;

namespace Flux
{
    internal class Entity2Selector : RectSelector2D
    {
        private readonly Drawing2 mDwg;
        private readonly Dictionary<Entity2, Entity2> mPartialPrev;

        private readonly Dictionary<Entity2, Entity2> mPartial = new();

        public Entity2Selector(Drawing2 dwg) => mDwg = dwg;
        public Entity2Selector(Drawing2 dwg, Dictionary<Entity2, Entity2> prevPartial)
            => (mDwg, mPartialPrev) = (dwg, prevPartial);

        public Dictionary<Entity2, Entity2> PartialSel => mPartial;

        #region Override

        protected override void Select(Bound2 bound, bool iCrossing)
        {
            // Crossing mode takes entities that touch the rectangle, while window mode requires
            // the whole bound to be inside.
            var plPreSel = iCrossing
                ? mDwg.VisibleEntities.Where(a => a.Crossing(bound)).ToList()
                : mDwg.VisibleEntities.Where(a => bound.Contains(a.Bound)).ToList();

            // Holding Shift adds to the existing selection instead of replacing it.
            if (UI.ShiftPressed)
                plPreSel.ForEach(s => BHub.SetSelection(s));
            else
                BHub.Selection = plPreSel;

            // Partial selection happens only in window mode.
            if (iCrossing) return;

            //---------------------------
            // Partial selection of E2Pline children (points / segments)
            foreach (var ep in mDwg.E2Plines)
            {
                // Ignore PreSel
                if (ep.IsSelected || ep.Pline.IsCircle)
                    continue;

                var nodes = ep.Pline.Nodes.Where(bound.Contains).ToArray();
                nodes.ForEach(n => mPartial.Add(new E2Point(n), ep));

                // A segment qualifies only when both of its end points lie inside the rectangle.
                var segs = ep.Pline.Segs.Where(s => bound.Contains(s.A) && bound.Contains(s.B)).ToArray();
                segs.ForEach(s => mPartial.Add(new E2Pline(s.ToPline()), ep));
            }

            ComposeWithPrevPartialSel();

            // Partial entities are attached to the drawing and its current layer.
            mPartial.Keys.ForEach(e =>
            {
                e.SetDwg(mDwg);
                e.Layer = mDwg.CurrentLayer;
            });
        }

        private void ComposeWithPrevPartialSel()
        {
            if (mPartialPrev == null)
                return;

            var nodes = mPartial.Keys.OfType<E2Point>().Select(n => n.Pt).ToHashSet();
            foreach (var (par, e2p) in mPartialPrev)
            {
                if (e2p is not E2Pline ep)
                    continue;
                var pl = ep.Pline;
                var cnt = pl.Count;

                if (mPartial.ContainsKey(par))
                    continue;

                mPartial.Add(par, ep);
                if (par is not E2Point enp)
                    continue;

                nodes.Add(enp.Pt);
                var nd = pl.GetClosestNode(enp.Pt);
                // Adds the segment to the next node if that node is also chosen; an open
                // polyline's last node has no next node, and in a closed one with 4 segments, node
                // 3 wraps to node 0.
                if (pl.IsClosed || nd < cnt - 1)
                {
                    var ndn = (nd + 1) % cnt;
                    var ptn = pl.GetNode(ndn);
                    if (nodes.Contains(ptn))
                        mPartial.Add(new E2Pline(pl[nd].ToPline()), ep);
                }
                // The same check is made toward the previous node, with wrap-around only when the
                // polyline is closed.
                if (pl.IsClosed || nd > 0)
                {
                    var ndp = (nd - 1 + cnt) % cnt;
                    var ptp = pl.GetNode(ndp);
                    if (nodes.Contains(ptp))
                        mPartial.Add(new E2Pline(pl[ndp].ToPline()), ep);
                }
            }

            // Any polyline whose nodes are all chosen is selected as a whole.
            foreach (var ep in mDwg.E2Plines)
                if (ep.Pline.Nodes.All(nodes.Contains))
                    BHub.SetSelection(ep);
        }

        #endregion
    }
}
