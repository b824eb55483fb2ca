/*
 * Base for curve modes defined by three points. P0 comes from boxes 0 and 1, and P1 and P2 are
 * held as offsets Dv1 and Dv2 from P0 in boxes 2 to 5. Mouse phases 0, 1 and 2 set the points in
 * turn. Because the offsets are kept, retyping P0 carries the other two points with it.
 */
using Geo;

namespace Flux
{
    /// <summary>
    /// Defines an abstract (and possibly incomplete) RMB mode that generates
    /// curves by clicking 3 points.
    /// </summary>
    internal abstract class Curve3PMaker : OnePlineMaker
    {
        protected Vector2 Dv1;
        protected Vector2 Dv2;

        //==================================================================== ctor

        public Curve3PMaker( Drawing2 dwg, EMode mode, int phases,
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

                case 0: case 1:
                    P0 = Geo.P2( Arg[0], Arg[1] );
                    // Reapplies both stored offsets so P1 and P2 move with P0: P0 going from (0,0)
                    // to (5,0) with Dv1 (1,2) puts P1 at (6,2).
                    TypedIn( 2, Arg[2] ); TypedIn( 4, Arg[4] );
                    break;

                case 2: case 3:
                    // The assignments inside the arguments update Dv1 from the typed values while
                    // P1 is computed.
                    P1 = P0.Move( Dv1.X = Arg[2], Dv1.Y = Arg[3] );
                    break;

                case 4: case 5:
                    P2 = P0.Move( Dv2.X = Arg[4], Dv2.Y = Arg[5] );
                    break;
            }
        }

        protected override void OnMouse( int phase, bool click )
        {
            switch( phase )
            {
                default: return;

                case 0:
                    Set( 0, P0, click );
                    break;

                case 1:
                    // The mouse offset is stored so a later change to P0 keeps it.
                    Set( 2, Dv1 = P1 - P0, click );
                    break;

                case 2:
                    Set( 4, Dv2 = P2 - P0, click );
                    break;
            }
        }
    }
}
