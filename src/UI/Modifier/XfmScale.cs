/*
 * Scales the drawing about a picked center. Phase 0 picks the center P0, phase 1 a reference point
 * P1 whose distance from P0 is the unit, and phase 2 a point P2 whose distance from P0 gives the
 * factor. The factor can also be typed into box 2, and boxes 0 and 1 set the center's coordinates.
 */
namespace Flux
{
   internal sealed class XfmScale : XfmModifier 
   {
      public XfmScale( Drawing2 dwg ) : base( dwg, EMode.Scale, 3, 2531, 2534 )
      {
         SetInputType( 2, EWidgetInput.Number );
      }

      protected override void OnMouse( int phase, bool click )
      {
         base.OnMouse( phase, click );
   
         switch( phase )
         {
            case 0 : Set( 0, P0, click );  break;

            case 1 : mRefDist = P1.DistTo( P0 );   break;

            // Example: with P1 2 units from P0 and P2 5 units away, the scale is 2.5.
            case 2 : Set( 2, mScale = P2.DistTo( P0 ) / mRefDist, click );   break;
         }
      }

      protected override void TypedIn( int box, double value )
      {
         base.TypedIn( box, value );

         switch( box )
         {
            case 0 : P0 = Geo.P2( value, P0.Y );  break;

            case 1 : P0 = Geo.P2( P0.X, value );  break;

            case 2 : mScale = value;   break;
         }
      }

      protected override void DrawFeedback()
      {
         if( Phase == 1 ) {
            Lux.DrawPline( Pline.MakeLine( P0, P1 ) );
         }
         else if( Phase == 2 && ! P1.EQ( P2 ) ) {
            Lux.DrawPline( Pline.MakeLine( P0, P1 ) );
            Lux.DrawPline( Pline.MakeLine( P0, P2 ) );
         }
      }
      
      protected override Matrix2 GetXfm( int phase )
      {
         // Factors outside 0.01 to 100 give no transform, and neither does any phase other than 2.
         if( mScale < 0.01 || mScale > 100.0 )
            return null;
   
         return phase != 2 ? null : Matrix2.Scaling( P0, mScale, mScale );
      }
      
      private double mRefDist;

      private double mScale;
   }
}
