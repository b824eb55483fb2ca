/*
 * Adds a Ctrl mode to the single-pline detour: with Ctrl held, the detour built for the clicked
 * segment is rebuilt for every segment of the pline and applied in turn. Without Ctrl, or with no
 * pline picked, the base behaviour runs. GetAllDetours builds the candidates by temporarily moving
 * mIdx over every segment, because the subclass's GetDetour and GetDiscardPoint read mIdx.
 * Completed and DrawMore then filter the candidates with the same test, so the preview matches the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geo;

namespace Flux
{
    /// <summary>
    /// Extends the base class for when a corner is being modified in some way.
    /// </summary>
    internal abstract class CornerModifier : OnePlineModifier
    {
        /// <summary>
        /// Position of P0 along the clicked segment, from GetLie; compared with 0.5 to pick the
        /// segment's start or end node as the node each detour needs.
        /// </summary>
        protected double Lie;

        //==================================================================== ctor

        public CornerModifier( Drawing2 dwg, EMode mode, int phases,
                               int prompt, int input )
            : base( dwg, mode, phases, prompt, input )
        {
            KeyboardMouseTandem = true;
        }

        //========================================================= 'virtual' events

        protected override void Completed()
        {
            if( !UI.CtrlPressed || mEP == null ) { base.Completed(); return; }

            // Apply all consecutive detours...
            int i = Dwg.Entities.IndexOf( mEP );
            Pline pl = mEP.Pline;

            IEnumerable<Tuple<Pline, Point2, Point2>> all = GetAllDetours();
            foreach( Tuple<Pline, Point2, Point2> tup in all )
            {
                Pline plDetoured = pl.Detoured( tup.Item1, tup.Item2 );
                // Candidates were built against the original pline but are applied to the growing
                // result, so a detour is skipped once its admit node (Item3) is gone from the
                // pline built so far.
                if( plDetoured != null && pl.Nodes.Contains( tup.Item3 ) )
                    pl = plDetoured;
            }

            // Removing and inserting at the same index keeps the entity's place in the drawing's
            // entity order.
            Dwg.Entities.RemoveAt( i );
            Dwg.Entities.Insert( i, new E2Pline( pl ) );

            Snap.RefPoint = Point2.Nil;
            mEP = null;
        }

        protected sealed override void DrawMore()
        {
            if( !UI.CtrlPressed || mEP == null ) { base.DrawMore(); return; }

            Pline pl = mEP.Pline;
            IEnumerable<Tuple<Pline, Point2, Point2>> all = GetAllDetours();
            foreach( Tuple<Pline, Point2, Point2> tup in all )
            {
                Pline plDetoured = pl.Detoured( tup.Item1, tup.Item2 );
                if( plDetoured != null && pl.Nodes.Contains( tup.Item3 ) )
                {
                    // Only the detours that Completed would apply are drawn, using the same node
                    // test.
                    Lux.DrawPline( tup.Item1 );
                    pl = plDetoured;
                }
            }
        }

        protected override void OnMouse( int phase, bool click )
        {
            base.OnMouse( phase, click );
            if( mEP == null ) return;
            // Lie is taken from the clicked segment only, after the base has set mEP and mIdx, and
            // is reused for every segment in GetAllDetours.
            Lie = mEP.Pline[mIdx].GetLie( P0 );
        }

        //============================================================== utilities

        private IEnumerable<Tuple<Pline, Point2, Point2>> GetAllDetours()
        {
            var result = new List<Tuple<Pline, Point2, Point2>>();
            int iClicked = mIdx; int n = mEP.Pline.Count; var plOld = mEP.Pline;
            for( int i = 0; i < n; i++ )
            {
                // Walks backwards from the clicked segment with wraparound: with n 5 and iClicked
                // 1 the order is 1, 0, 4, 3, 2.
                mIdx = (iClicked - i + n) % n;
                Pline pl = GetDetour(); Point2 ptDiscard = GetDiscardPoint();
                if( pl != null && plOld.Detoured( pl, ptDiscard ) != null )
                {
                    // Start node of segment mIdx if Lie is below 0.5, otherwise its end node, with
                    // % n wrapping the last segment's end to node 0.
                    Point2 ptAdmit = (Lie < 0.5)
                                   ? plOld.GetNode( mIdx )
                                   : plOld.GetNode( (mIdx + 1) % n );
                    result.Add( new Tuple<Pline, Point2, Point2>( pl, ptDiscard, ptAdmit ) );
                }
            }
            // Restored because mIdx was overwritten for each segment above.
            mIdx = iClicked;
            return result;
        }
    }
}
