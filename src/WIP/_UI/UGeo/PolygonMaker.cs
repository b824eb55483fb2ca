using System;
using Geo;

namespace Flux
{
    /// <summary>
    /// Defines a way to create a regular polygon inscribed or circumscribed on a typed
    /// radius, and rotated a typed angle.
    /// </summary>
    internal abstract class PolygonMaker : OnePlineMaker
    {
        //==================================================================== ctor

        public PolygonMaker( Drawing2 dwg, EMode mode, int phases,
                             int prompt, int input )
            : base( dwg, mode, phases, prompt, input )
        {
        }

        //======================================================= instance 'getters'

        protected Point2 Pt1 { get { return Geo.P2( Arg[1], Arg[2] ); } }

        /// <summary>
        /// The number of sides is kept between 3 and 512. The cast truncates, so 5.7 gives 5.
        /// </summary>
        protected int Sides { get { return (int)Arg[0].Clamp( 3, 512 ); } }

        protected double IntAngle
        {
            // This is the interior angle. A hexagon gives π·4/6, which is 120°.
            get { return Math.PI * (Sides - 2) / Sides; }
        }
    }
}
