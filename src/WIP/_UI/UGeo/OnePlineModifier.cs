/*
 * Base for edits that splice a replacement piece into one pline. OnMouse records the snapped pline
 * and the index of its segment nearest the snapped segment's midpoint. Subclasses build the detour
 * and a discard point from these. DrawMore previews the detour, and Completed swaps in the
 * detoured pline.
 */
using System;
using Geo;

namespace Flux
{
    /// <summary>
    /// Base class for widgets that modify a single Pline.
    /// </summary>
    internal abstract class OnePlineModifier : DwgWidget
    {
        /// <summary>
        /// Both are set by OnMouse; mEP is null while the mouse is not on a pline.
        /// </summary>
        protected E2Pline mEP; protected int mIdx;

        //==================================================================== ctor

        public OnePlineModifier( Drawing2 dwg, EMode mode, int phases,
                                 int prompt, int input )
            : base( dwg, mode, phases, prompt, input )
        {
            NoSnaps = true;
        }

        //=============================================== abstracts and overridables

        protected abstract Pline GetDetour();

        protected abstract Point2 GetDiscardPoint();

        //========================================================= 'virtual' events

        protected override void Completed()
        {
            Pline pl = GetDetour();
            if( pl != null )
            {
                Pline plDetoured = mEP.Pline.Detoured( pl, GetDiscardPoint() );
                // Since && binds before ||, the result is kept if it is open with nonzero
                // perimeter, or has nonzero area; otherwise the drawing is left unchanged.
                if( plDetoured.IsOpen && !plDetoured.Perimeter.IsZero()
                || !plDetoured.Area.IsZero() )
                    Dwg.Replace( mEP, new E2Pline(plDetoured) { Layer = mEP.Layer } );

                Snap.RefPoint = Point2.Nil;
                // Cleared only when a detour was built.
                mEP = null;
            }
        }

        protected override void DrawMore()
        {
            Pline pl = GetDetour(); if( pl != null ) Lux.DrawPline( pl );
        }

        protected override void OnMouse( int phase, bool click )
        {
            mEP = Snap.Entity as E2Pline;
            if( mEP == null ) return;
            Segment seg = Snap.Segment.Value; mIdx = mEP.Pline.GetClosestSeg( seg.Midpoint );
        }
    }
}
