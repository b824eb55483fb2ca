/*
 * Base for curve modes defined by two points. The first point comes from boxes 1 and 2, and the
 * second is kept as an offset mDiff in boxes 3 and 4. Mouse phase 0 places the first point and
 * phase 1 the offset. Pt1, Pt2, Radius and Cen derive the geometry for subclasses from Arg, mDiff
 * and the CCW and Minor flags.
 */
using System;
using Geo;

namespace Flux
{
    /// <summary>
    /// Defines an abstract (and possibly incomplete) RMB mode that generates
    /// curves by clicking 2 points.
    /// </summary>
    internal abstract class Curve2PMaker : OnePlineMaker
    {
        protected double Dist;
        protected double Ang;
        protected bool Minor;
        protected bool CCW;

        /// <summary>
        /// Offset from the first point to the second, so the second point follows when the first is
        /// retyped.
        /// </summary>
        private Vector2 mDiff;

        //==================================================================== ctor

        public Curve2PMaker( Drawing2 dwg, EMode mode, int phases,
                             int prompt, int input )
            : base( dwg, mode, phases, prompt, input )
        {
            CtrlClickFinish = true;
        }

        //========================================================= 'virtual' events

        protected override void TypedIn( int box, double value )
        {
            switch( box )
            {
                default: return;

                case 1: case 2:
                    // Both coordinate boxes rebuild P0 from the two stored args, so typing one
                    // coordinate keeps the other.
                    P0 = Geo.P2( Arg[1], Arg[2] );
                    break;

                case 3: case 4:
                    mDiff = new Vector2( Arg[3], Arg[4] );
                    break;
            }
        }

        protected override void OnMouse( int phase, bool click )
        {
            switch( phase )
            {
                default: return;

                case 0:
                    Set( 1, P0, click );
                    break;

                case 1:
                    // The offset is stored as well as sent to the boxes, which keeps Pt2 tracking
                    // the mouse.
                    Set( 3, mDiff = P1 - P0, click );
                    break;
            }
        }

        protected Point2 Cen
        {
            // The side flag given to Get2PCircleCenter flips when exactly one of CCW and Minor is
            // set.
            get { return Geo.Get2PCircleCenter( Pt1, Pt2, Radius, CCW ^ Minor ); }
        }

        protected Point2 Pt1 { get { return Geo.P2( Arg[1], Arg[2] ); } }

        protected Point2 Pt2 { get { return Pt1 + mDiff; } }

        protected double Radius
        {
            get
            {
                // Half the distance between the points is the smallest radius a circle through
                // both can have; points 6 apart give 3.
                double r = Pt1.DistTo( Pt2 ) / 2;
                return r.Clamp( Math.Abs( Arg[0] ), r );
            }
        }
    }
}
