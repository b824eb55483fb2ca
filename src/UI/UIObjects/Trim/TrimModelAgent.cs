/*
 * Activating builds a scene of the part's trim job, bounded by the surface model, and restores the
 * saved view state. Deactivating stores the scene state on the trim job.
 */
using System.Windows;

namespace Flux
{
   /// <summary>
   /// A viewport that edits part trim toolpaths
   /// </summary>
   class TrimModelAgent : PartEditAgent
   {
      public TrimModelAgent( PartEditor edit ) : base( edit ) { }
      public override void Activate( bool active )
      {
         base.Activate( active );
         if( active )
         {
            VModel vMdl = MakeWrapperVM( new TrimJobVM( mPart.TrimJob ) );
            mScene = new Scene( vMdl, mPart.SurfaceModel.Bound );
            // The trim job's state comes first, and the surface model's state is the fallback;
            // with neither, the scene keeps its defaults.
            AgentState cached = mPart.TrimJob.AgentState as AgentState ?? (AgentState)mPart.SurfaceModel?.AgentState;  /// Last one used to override
            cached?.ApplyTo( mScene );
            Lux.UIScene = mScene;
         }
         else
         {
            mPart.TrimJob.AgentState = new AgentState( mScene );
            mScene = null;
         }
      }
   }
}
