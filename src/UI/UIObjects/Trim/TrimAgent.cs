/*
 * Activating builds a scene of the part's trim tech model and restores its last view state before
 * making it the UI scene. Deactivating saves that scene state on the trim tech and drops the
 * scene.
 */
using System.Linq;
using System.Windows;

namespace Flux
{
   /// <summary>
   /// A viewport that edits part trim toolpaths
   /// </summary>
   class TrimAgent : PartEditAgent
   {
      public TrimAgent( PartEditor edit ) : base( edit ) { }
      public override void Activate( bool active )
      {
         base.Activate( active );
         if( active )
         {
            VModel vMdl = MakeWrapperVM( new TrimTechVM( mPart.TrimTech ) );
            Bound3 bound = mPart.SurfaceModel.Bound;
            // The wrist reach bound is added to the bound so that reach stays in the view.
            bound.Union( mPart.TrimTech.WristReachBound );
            mScene = new Scene( vMdl, bound );
            // The trim tech's saved state is used first; the trim job's state is used only when
            // the tech has none.
            AgentState cached = (AgentState)mPart.TrimTech.AgentState ?? (AgentState)mPart.TrimJob.AgentState;  /// Last one used to override
            cached?.ApplyTo( mScene );
            Lux.UIScene = mScene;
         }
         else
         {
            mPart.TrimTech.AgentState = new AgentState( mScene );
            mScene = null;
         }
      }
   }
}
