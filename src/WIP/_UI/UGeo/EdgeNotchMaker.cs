/*
 * Builds a notch on the straight segment of a pline under the mouse. Arg[0] is the offset from the
 * segment end nearer the click, Arg[2] the width, Arg[3] the depth and Arg[4] the U corner radius;
 * Arg[1] is kept equal to Arg[0] plus half the width. OnMouse caches the segment, the lie and the
 * length. GetDetour and GetDiscardPoint use these to measure from the end the mouse is nearer.
 * Mode picks a rectangular recess, a V or a rounded U on the mouse's side of the segment.
 */
using System;
using Geo;

namespace Flux
{
    /// <summary>
    /// Defines a way to create a detour on the basis of width, depth and offset parameters.
    /// </summary>
    internal abstract class EdgeNotchMaker : OnePlineModifier
    {
        /// <summary>
        /// Read when the width is typed: true keeps box 1's value fixed and moves box 0, false does
        /// the reverse.
        /// </summary>
        protected bool IsOffsetModifiedLast = true;

        private Segment mSeg;
        private double mfLie;
        private double mfLength;

        //==================================================================== ctor

        public EdgeNotchMaker( Drawing2 dwg, EMode mode, int phases,
                               int prompt, int input )
            : base( dwg, mode, phases, prompt, input )
        {
            KeyboardMouseTandem = true;
        }

        //========================================================= 'virtual' events

        protected override void OnMouse( int phase, bool click )
        {
            base.OnMouse( phase, click );
            if( mEP == null ) return;
            mSeg = mEP.Pline[mIdx]; mfLie = mSeg.GetLie( P0 ); mfLength = mSeg.Length;
        }

        protected override void TypedIn( int box, double value )
        {
            switch( box )
            {
                default: return;
                // Offset 10 with width 4 sets box 1 to 12; box 1 typed as 12 sets box 0 to 10.
                case 0: Set( 1, value + Arg[2] / 2, true ); IsOffsetModifiedLast = false; break;
                case 1: Set( 0, value - Arg[2] / 2, true ); IsOffsetModifiedLast = true; break;
                // Width 8 with box 1 held at 12 moves box 0 to 8; with box 0 held at 10 it moves
                // box 1 to 14.
                case 2: if( IsOffsetModifiedLast ) Set( 0, Arg[1] - value / 2, true );
                        else Set( 1, Arg[0] + value / 2, true ); break;
            }
        }

        protected override Point2 GetDiscardPoint()
        {
            double a = Math.Abs( Arg[0] ), b = Math.Abs( Arg[2] ) / 2;
            // Middle of the notch as a fraction of the segment: length 100, offset 10 and width 20
            // give 0.2 from the near end, or 0.8 when lie is 0.5 or more.
            return mSeg.GetPointAt( mfLie < 0.5 ? (a + b) / mfLength : 1 - (a + b) / mfLength ); 
        }

        protected override Pline GetDetour()
        {
            if( mEP == null || mSeg.IsCurved ) return null;

            double a = Math.Abs( Arg[0] );
            double b = Math.Abs( Arg[2] );
            double c = Math.Abs( Arg[3] );

            // Protect against weird situations...

            if( a + b - mfLength > 1e-6 || b.IsZero() || c.IsZero() )
                return null;

            // The notch goes on the mouse's side of the segment; a mouse exactly on the line gives
            // no notch.
            int side = GLMouse.Pos2D.Side( mSeg.A, mSeg.B );
            if( side == 0 ) return null;

            // pt1 always comes before pt2 along the segment: length 100, a 10 and b 20 give 0.1
            // and 0.3 near the start, or 0.7 and 0.9 near the end.
            Point2 pt1 = mSeg.GetPointAt( mfLie < 0.5 ? (a) / mfLength : 1 - (a + b) / mfLength );
            Point2 pt2 = mSeg.GetPointAt( mfLie < 0.5 ? (a + b) / mfLength : 1 - (a) / mfLength );

            // Perpendicular to the segment, turned towards the mouse side.
            double ang = mSeg.Slope, angNorm = ang + side * Math.PI / 2;

            if( Mode == EMode.EdgeRecess )
                return new Pline().Add( pt1 ).Add( pt1.RadialMove( c, angNorm ) )
                                  .Add( pt2.RadialMove( c, angNorm ) ).Add( pt2 );

            if( Mode == EMode.EdgeV )
                return new Pline().Add( pt1 ).Add( pt1.Midpoint( pt2 ).RadialMove( c, angNorm ) ).Add( pt2 );

            if( Mode == EMode.EdgeU )
            {
                double d = Math.Abs( Arg[4] );
                // An unset or oversized radius falls back to the smaller of depth and half width:
                // width 20 and depth 6 give 6.
                if( d.IsZero() || d - b / 2 > 1e-6 || d - c > 1e-6 ) d = Math.Min( c, b / 2 );
                Point2 pt1a = pt1.RadialMove( c - d, angNorm );
                // pt1b lies d from both pt1a and pt1c, and pt1e lies d from both pt1d and pt2a, so
                // they sit at the centres of the two rounded corners.
                Point2 pt1b = mSeg.GetPointAt( mfLie < 0.5 ? (a + d) / mfLength : 1 - (a + b - d) / mfLength ).RadialMove( c - d, angNorm );
                Point2 pt1c = mSeg.GetPointAt( mfLie < 0.5 ? (a + d) / mfLength : 1 - (a + b - d) / mfLength ).RadialMove( c, angNorm );
                Point2 pt1d = pt1c.RadialMove( b - 2 * d, ang );
                Point2 pt1e = pt1b.RadialMove( b - 2 * d, ang );
                Point2 pt2a = pt2.RadialMove( c - d, angNorm );
                return new Pline().Add( pt1 ).Add( pt1a, pt1b, side == -1 ).Add( pt1c ).Add( pt1d, pt1e, side == -1 )
                                  .Add( pt2a ).Add( pt2 ).Cleanup( true, 0 );
            }

            return null;
        }
    }
}
