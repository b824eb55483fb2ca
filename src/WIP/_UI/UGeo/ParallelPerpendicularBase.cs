/*
 * Base for modes that build plines relative to a picked segment. The phase 0 click stores the
 * snapped segment and where P0 lies on it; a click with no segment is rejected. Subclasses produce
 * plines per phase through MakePlines, previewed on each draw and added on completion using the
 * last phase.
 */
using System.Linq;
using Geo;

namespace Flux
{
    /// <summary>
    /// Defines base class for operations that build perpendiculars and parallels to an entity.
    /// </summary>
    internal abstract class ParallelPerpendicularBase : DwgWidget
    {
        protected Segment? mSeg;
        protected double mLie;

        //==================================================================== ctor

        public ParallelPerpendicularBase( Drawing2 dwg, EMode mode, int phases,
                                          int prompt, int input )
            : base( dwg, mode, phases, prompt, input )
        {
            TypingShiftsPhase = false;
        }

        //=============================================== abstracts and overridables

        protected abstract Pline[] MakePlines( int nPhase );

        //========================================================= 'virtual' events

        protected override void Completed()
        {
            // The last phase's plines are the ones committed.
            Pline[] pls = MakePlines( CPhases - 1 );
            // Null plines are dropped, as are degenerate ones: open with zero perimeter or closed
            // with zero area.
            if( pls != null )
                pls.NonNull().Where( p => p.IsOpen && !p.Perimeter.IsZero()
                                 || !p.Area.IsZero() ).ForEach( p => Dwg.Add( p ) );
            mSeg = null; Snap.RefPoint = Point2.Nil;
        }

        protected override void DrawMore()
        {
            Pline[] pls = MakePlines( Phase ); if( pls != null ) pls.ForEach( p => Lux.DrawPline( p ) );
        }

        protected override void OnMouse( int phase, bool click )
        {
            if( phase == 0 && click ) 
            {
                mSeg = Snap.Segment;
                // A click off any segment is refused, so mSeg has a value past phase 0.
                RejectClick = !mSeg.HasValue;
                if( mSeg.HasValue ) mLie = mSeg.Value.GetLie( P0 );
            }
        }
    }
}
