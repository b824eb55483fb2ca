/*
 * Base for modes that transform the selected entities by a Matrix2 that subclasses supply per
 * phase. During drawing the matrix is widened to a Matrix3 on an XfmVModel whose group holds
 * clones of the selection on a temporary layer, so the preview moves without touching the
 * entities. Completion removes the originals unless Ctrl is held, adds transformed clones as the
 * new selection and empties the group. mDrawFeedback is set by mouse input and cleared by typing.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Geo;

namespace Flux
{
    /// <summary>
    /// Defines a vehicle for the Rotate, Scale, and Translate Cad modes.
    /// </summary>
    internal abstract class XfmModifier : EntSelectorToModify
    {
        /// <summary>
        /// Temporary layer for the preview clones, created on Attach with the feedback colour.
        /// </summary>
        private Layer2 mFBLayer;
        private GroupVModel mGroup;
        private XfmVModel mXfmVM;
        private Matrix2 mXfm;
        private bool mDrawFeedback;

        //==================================================================== ctor

        public XfmModifier( Drawing2 dwg, EMode mode, int phases,
                            int prompt, int input )
            : base( dwg, mode, phases, prompt, input )
        {
            NoSnaps = false;
            mGroup = new GroupVModel( null, new List<Entity2VM>() );
            mXfmVM = new XfmVModel( null, Matrix3.Identity, mGroup );
        }

        //========================================================= 'virtual' events

        public override void Attach()
        {
            base.Attach();
            (VM as WidgetVModel).SetChild( mXfmVM );
            mFBLayer = new Layer2( "Feedback", UILayers.GetColor( ELayer.TmpFeedback,
                                   VM.Mood, Lux.Color ), ELType.Solid, Layer2.EUse.Temporary );
        }

        protected override void Completed()
        {
            // Uses the matrix cached by the last DrawMore, computing the final phase's matrix only
            // if none is cached.
            if( mXfm == null ) mXfm = GetXfm( CPhases - 1 );
            if( mXfm != null )
            {
                var ies = Ents.ToList(); ies.ForEach( e => e.IsSelected = false );
                // With Ctrl held the originals stay, so the result is a transformed copy.
                if( !UI.CtrlPressed ) Dwg.Entities.RemoveRange( ies ); 

                foreach( Entity2 ie in ies )
                {
                    Entity2 ie2 = ie.Clone();
                    ie2.XForm( mXfm ); Dwg.Entities.Add( ie2 ); ie2.IsSelected = true;
                }

                // Ents is reread, so the new selection is the transformed clones.
                BHub.Selection = Ents;
            }
            mGroup.FlushChildren(); mXfm = null; Snap.RefPoint = Point2.Nil;
        }

        protected sealed override void DrawMore()
        {
            if( mDrawFeedback )
            {
                ELayer lay = Lux.Layer; Lux.Layer = ELayer.Feedback;
                DrawFeedback();
                Lux.Layer = lay;
            }
            // The assignment caches the matrix for Completed; a null matrix leaves the preview as
            // it is.
            if( (mXfm = GetXfm( Phase )) == null ) return;

            // The 2D linear part fills the top-left 2x2 and DX, DY go into the fourth row, leaving
            // z unchanged.
            mXfmVM.Xfm = new Matrix3( mXfm.M11, mXfm.M12, 0, 0,
                                      mXfm.M21, mXfm.M22, 0, 0,
                                             0,        0,  1, 0,
                                         mXfm.DX,  mXfm.DY, 0, 1 );

            // Clones are built only while the group is empty; Completed and Escape flush it so the
            // next preview rebuilds them.
            if( mGroup.GetChildVM( 0 ) == null )
                foreach( Entity2 ent in Ents )
                {
                    var ie = ent.Clone(); ie.SetDwg( Dwg ); ie.IsSelected = false; ie.Color = Color32.Nil;
                    ie.Layer = mFBLayer; mGroup.AddChild( Entity2VM.Make( ie ) );                    
                }
        }

        protected override void OnMouse( int phase, bool click )
        {
            // Mouse input turns the feedback drawing on.
            mDrawFeedback = true; base.OnMouse( phase, click );
        }

        protected internal override void PanelKeyPressed( Key key )
        {
            if( key == Key.Escape ) { mGroup.FlushChildren(); BHub.ClearSelection(); }
            base.PanelKeyPressed( key );
        }

        protected override void TypedIn( int box, double value )
        {
            // Typed values turn it off, so DrawFeedback follows only mouse input.
            mDrawFeedback = false;
        }

        protected virtual void  DrawFeedback() {}

        //============================================ abstracts and 'overridables'

        protected abstract Matrix2 GetXfm( int phase );
    }
}
