using Geo;

namespace Flux
{
    /// <summary>
    /// Defines a base class for the modes that mirror or delete a notch.
    /// </summary>
    internal abstract class MirrorDeleteNotchBase : OnePlineModifier
    {
        protected Point2 PtDiscard;
        /// <summary>
        /// -1 means no second segment has been chosen yet. It is reset after every completion.
        /// </summary>
        protected int SegIdx2 = -1;

        //==================================================================== ctor

        public MirrorDeleteNotchBase( Drawing2 dwg, EMode mode )
            : base( dwg, mode, 2, 2549, 0 )
        {
        }

        //========================================================= 'virtual' events

        protected override void Completed()
        {
            // The reset comes after base.Completed, because that call still reads PtDiscard
            // through GetDiscardPoint.
            base.Completed(); SegIdx2 = -1; PtDiscard = Point2.Nil;
        }

        protected override void OnMouse( int phase, bool click )
        {
            // Phase 0 picks the Pline and segment through the base class. The later phase picks
            // the second segment.
            if( phase == 0 ) base.OnMouse( phase, click );
            else
            {
                if( Snap.Entity is E2Pline ) // last click must also be on a Pline...
                {
                    if( (Snap.Entity as E2Pline) != (mEP) ) // ...on the same one.
                    {
                        // A click on a different Pline is rejected and leaves SegIdx2 unchanged.
                        if( click ) RejectClick = true; return;
                    }
                    Segment seg = Snap.Segment.Value;
                    SegIdx2 = mEP.Pline.GetClosestSeg( seg.Midpoint );
                }
            }
        }

        protected override Point2 GetDiscardPoint()
        {
            return PtDiscard;
        }
    }
}
