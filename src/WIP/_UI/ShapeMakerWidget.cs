/*
 * Shows a StdShapeEditor while the widget is attached and places the editor's shapes in the
 * drawing. Each shape is shifted so that the editor's HoldingPt lands on P0, which comes from the
 * mouse or from typed X and Y values. The shifted shapes are previewed on every draw and added as
 * E2Pline entities on completion.
 */
using System.Linq;
using System.Collections.Generic;
using Geo;

using SW = System.Windows;

namespace Flux
{
    internal sealed class ShapeMakerWidget : DwgWidget
    {
        private StdShapeEditor mEditor = new StdShapeEditor();

        public ShapeMakerWidget( Drawing2 dwg ) :
            base( dwg, EMode.CommonShape, 1, 2576, 2577 )
        {
        }

        public override void Attach()
        {
            base.Attach(); mEditor.Show();
        }

        public override void Detach()
        {
            mEditor.Close(); mEditor = null; base.Detach();
        }

        protected override void Completed()
        {
            if( Shapes != null ) Shapes.ForEach( s => Dwg.Entities.Add( new E2Pline( s ) ) );
        }

        protected override void DrawMore()
        {
            // Detach sets mEditor to null, so this check stops a redraw after detaching from
            // reaching the editor.
            if( mEditor != null && Shapes != null ) Shapes.ForEach( s => Lux.DrawPline( s ) );
        }

        private IEnumerable<Pline> Shapes
        {
            get
            {
                // Translation by P0 minus HoldingPt: with HoldingPt (2,3) and P0 (10,10) every
                // shape moves by (8,7).
                Matrix2 m = Matrix2.Translation( P0 - mEditor.HoldingPt );
                return mEditor.Shapes == null ? null : mEditor.Shapes.Select( p => p.Xform( m ) );
            }
        }

        protected override void TypedIn( int box, double value )
        {
            switch( box )
            {
                case 0: P0 = Geo.P2( value, P0.Y ); break;
                case 1: P0 = Geo.P2( P0.X, value ); break;
            }
        }

        protected override void OnMouse( int phase, bool click )
        {
            // The mouse point feeds box 0, so mouse and typed coordinates both drive P0.
            Set( 0, P0, click );
        }
    }
}
