/*
 * Runs the cut-technology editing mode for a flat and filters the settings sheaf shown for it.
 * Activate builds a scene around a CutTechShellVM, reapplies any stashed AgentState, shows the
 * navigator and hooks empty-space clicks. Deactivate reverses that and stashes the scene back into
 * mTech.AgentState, so the two calls pair up. HandleCmd executes the commands that GetCmds lists
 * and keeps the measuring overlay in mMeasure. GetState, IsSubtreeValid and GetValues decide what
 * the sheaf editor shows, and OnSheafModified refreshes it when a setting that changes those
 * answers is edited.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using static Flux.SheafEdit;
using static Flux.Sheaf;

namespace Flux;
partial class CutAgent : ISheafEditFilter, ISheafEditListener
   {
   /// <summary>
   /// inPart is read by GetState to decide whether machine and kerf settings can be edited at all.
   /// </summary>
   public CutAgent( FlatTech tech, bool inPart=false )
      {
      mTech = tech;
      mInPart = inPart;
      }


   public FlatTech Tech => mTech;
   public Part Part => mTech.Dwg.Owner;


   /// <summary>
   /// A non-null newTech replaces the current tech before anything else reads mTech. makeWrapperVM
   /// may be null or return null, and in either case the shell VM itself becomes the scene's root.
   /// </summary>
   public Scene Activate( Func<VModel, VModel> makeWrapperVM, FlatTech newTech=null )
      {
      if( newTech!=null )
         mTech = newTech;

      var bound = mTech.Bound;

      // Unselect any selected steps
      mTech.AllSteps.ForEach( a => a.IsSelected=false );

      // Make main display
      var vm = new CutTechShellVM( mTech );
      var wrapperVM = makeWrapperVM?.Invoke( vm );
      var main = wrapperVM ?? vm;
      // The view extent is the bound inflated by one twentieth of its diagonal, so a diagonal of
      // 200 adds a margin of 10. Picking always goes to the inner shell VM, even when a wrapper is
      // the root.
      var scene = new Scene( main, bound.InflatedL( bound.Diagonal/20 ) ) { Picker2D=vm.Pick, };

      // Apply scene from last time
      ( (AgentState)mTech.AgentState )?.ApplyTo( scene );

      // Show navigator that controls bubbles and steps selection and visibility
      var nav = CutNavigator.Display( mTech );
      // Display can return null, and then no navigator is wired to the VM.
      if( nav!=null )
         nav.VModel = vm;
      // Deactivate assigns null to this event, which drops every subscriber and not just this
      // handler.
      BHub.ClickOnEmptySpace += vm.OnEmptyClick;

      return scene;
      }

   
   /// <summary>
   /// Expects the scene that Activate returned. The AgentState stored here is what the next
   /// Activate applies.
   /// </summary>
   public void Deactivate( Scene scene )
      {
      // Hide "Navigator"
      CutNavigator.Display( null );

      // Stop measuring
      mMeasure?.Detach();
      mMeasure=null;

      BHub.ClickOnEmptySpace=null;

      // Stash scene
      mTech.AgentState=new AgentState( scene );
      }


   /// <summary>
   /// The fourth entry depends on the machine configuration through GetTechCmd.
   /// </summary>
   public ECmd[] GetCmds()
      {
      return new ECmd[]
         {
         ECmd.PCRun,
         ECmd.SheafSettings,
         ECmd.CmdBarConfig,
         GetTechCmd(),
         ECmd.CutSequenceLines,
         ECmd.Measure
         };
      }


   /// <summary>
   /// A machine with both punch and cut gets PCBuildContent. One with only one of them, or neither,
   /// gets MCSettings.
   /// </summary>
   public ECmd GetTechCmd()
      {
      var tech = ECmd.MCSettings;

      if( mTech.Config.Machine.Punch!=null && mTech.Config.Machine.Cut!=null )
         tech=ECmd.PCBuildContent;

      return tech;
      }


   /// <summary>
   /// Returns true when the command was handled here and false when the caller should handle it, as
   /// for AppSettings and unknown commands. Picks that match no inner case reach the break and
   /// still return true.
   /// </summary>
   public bool HandleCmd( ECmd cmd, object[] a )
      {
      // Do not show navigator in command bar
      CutNavigator.Collapse();

      switch( cmd )
         {
         case ECmd.CmdBarConfig:
            using( new CmdBarMode( cmd ) )
               {
               var pick = UI.PickOne( EGTag.CutSettings, EGTag.MCSettings, EGTag.AppSettings, EGTag.Separator, EGTag.Cancel );
               // Selection is cleared only for a real choice, so cancelling leaves it as it was.
               if( pick!=EGTag.Cancel )
                  BHub.ClearSelection();

               switch( pick )
                  {
                  case EGTag.CutSettings:
                     using( new PropMemo( CmdBar.It, nameof( CmdBar.SelectedCmd ), cmd ) )
                        SheafEdit.Run( EPreset.CutTech, this );
                     return true;

                  case EGTag.MCSettings:
                     using( new PropMemo( CmdBar.It, nameof( CmdBar.SelectedCmd ), cmd ) )
                        SheafEdit.Run( EPreset.CutMachine, mTech.Config.Machine );
                     return true;

                  case EGTag.AppSettings:
                     return false;

                  case EGTag.Cancel:
                     return true;
                  }
               }
            break;

         case ECmd.DisplaySettings:
            using( new CmdBarMode( ECmd.DisplaySettings ) )
               new SheafEdit( mTech.DisplaySettings, 6002, null, null, ESpActions.None, false ).Run();
            break;

         case ECmd.CutSequenceLines:
            mTech.DisplaySettings.ShowSequenceLines=!mTech.DisplaySettings.ShowSequenceLines;
            break;

         case ECmd.PCRun:
            using( new CmdBarMode( ECmd.PCRun ) )
               {
               var pick = UI.PickOne( EGTag.AutoToolDropTooling, EGTag.AutoTool, EGTag.RecomputeCutSequence, EGTag.RecomputeRouting, EGTag.Separator, EGTag.Cancel );
               if( pick!=EGTag.Cancel )
                  BHub.ClearSelection();

               switch( pick )
                  {
                  case EGTag.AutoTool:
                  case EGTag.AutoToolDropTooling:
                     Part.Dwg.PrepareForCAM( false );
                     // AutoToolDropTooling passes the DropTooling flag, while plain AutoTool
                     // passes no flags.
                     Part.DoCutTooling( pick==EGTag.AutoToolDropTooling ? EDoFlags.DropTooling : 0 );
                     Undo.Mark( pick.XL() );
                     return true;

                  case EGTag.RecomputeCutSequence:
                     // When a sequence already exists it is marked dirty and rebuilt at once.
                     // Otherwise it is only marked dirty.
                     if( mTech.IsSequenceReady )
                        { mTech.SequenceDirty(); mTech.ComputeSequenceNow(); }
                     else
                        mTech.SequenceDirty();
                     Undo.Mark( pick.XL() );
                     return true;

                  case EGTag.RecomputeRouting:
                     // Same pattern as the sequence case, but only routing is marked dirty before
                     // any rebuild.
                     if( mTech.IsSequenceReady )
                        { mTech.RoutingDirty(); mTech.ComputeSequenceNow(); }
                     else
                        mTech.RoutingDirty();
                     Undo.Mark( pick.XL() );
                     return true;

                  case EGTag.Cancel:
                     return true;
                  }
               }
            break;

         case ECmd.PCBuildContent: ShowRelated();
            break;

         case ECmd.MCSettings:
            using( new CmdBarMode( ECmd.MCSettings ) )
               {
               // The laser database editor is opened only when the machine has a cut head, so a
               // punch-only machine does nothing here.
               if( mTech.Config.Machine.Cut!=null )
                  BA.RunDialog( new LaserDBEditor( mTech.Config, false ) );
               }
            break;

         // Measure acts as a toggle. The first press builds a drawing from the real traces of
         // TraceCut steps and the scrap paths of ScrapCut steps, and other step kinds add nothing
         // to it.
         case ECmd.Measure:
            if( mMeasure==null )
               {
               var d = new Drawing2();
               foreach( var step in mTech.AllSteps )
                  switch( step )
                     {
                     case TraceCut trace:
                        foreach( var p in trace.TracesReal )
                           d.Entities.Add( new E2Pline( p ) );
                        break;

                     case ScrapCut scrap:
                        foreach( var path in scrap.Paths )
                           d.Entities.Add( new E2Pline( new Pline( path.Pts ) ) );
                        break;
                     }

               mMeasure=new Measure2D( d );
               // Notice selected command must be set after mMeasure is established to prevent recursion
               CmdBar.SelectedCmd=ECmd.Measure;
               }
            else
               {
               // A second press removes the overlay and clears the selected command.
               mMeasure.Detach();
               mMeasure=null;

               CmdBar.SelectedCmd=ECmd.None;
               }

            break;

         default:
            return false;
         }

      return true;
      }
   public bool HandleKey( Key key )
      {
      // Escape ends an active measurement by sending the same toggle command. Any other key, or
      // Escape with no measurement, is left unhandled.
      if( key == Key.Escape && mMeasure!=null )
         {
         HandleCmd( ECmd.Measure, null );
         return true;
         }

      return false;
      }
   /// <summary>
   /// Settings not listed in these cases fall through to the machine's own GetState.
   /// </summary>
   public EState GetState( SH sh, string path )
      {
      switch( sh )
         {
         case SH.LCActy: // Activity
         case SH.LCActyF: // Post activity, function
         case SH.LCCmd: // GCode Command
         case SH.LCCmdF: // GCode Command, function
            return EState.Normal;

         // Make software-only until support known
         case SH.PCFlIn: // Flat In
         case SH.PCFlOut: // Flat Out
         case SH.PCLocOverride: // Locator Override
         case SH.PCManualMatterArc: // Arc
         case SH.PCManualMatterCir: // Circle
         case SH.PCManualMatterPt: // Point
         case SH.PCManualMatterSeg: // Segment
         case SH.PCLine: // Line
            return EState.Disabled;

         // Show component kind only if route around holes is on
         case SH.PCComponentKind:
         case SH.PCTabWidth:
            // Component kind and tab width are shown only while route-around-holes is on.
            return mTech.Config.SettingsLaserSeq.RouteAroundHoles ? EState.Normal : EState.Invisible;

         // Deeply sub-dued while vaporizing is not yet supported
         case SH.PCLaserFocus: // Laser focus
         case SH.PCSeqOrigin: // Cut origin
         case SH.PCBlastType: // Blast type
            // A null LaserPage counts as no vaporization support, which hides these settings.
            return mTech.Config.LaserPage?.SupportsVaporization == true ? EState.Normal : EState.Invisible;

         // Make not editable when part is not kept flat
         case SH.LCMachine:
            return mInPart ? EState.Normal : EState.Disabled;

         // Kerf is handled in part edit when there is shearing
         case SH.LTComp:
         case SH.LCLasForce:
         case SH.LCKerf:
            // Inside a part these settings are Normal for a sheared sheet and Invisible otherwise.
            // Outside a part they are always Disabled.
            return mInPart ? ( mTech.Config.Settings.ShearedSheet ? EState.Normal : EState.Invisible ) : EState.Disabled;

         default:
            return mTech.Config.Machine.GetState( sh, path );
         }
      }
   /// <summary>
   /// Accepts the root path and ".Cut", and anything under ".Cut." except Layout and Output. Laser
   /// paths need a cut head and Punch paths need a punch. For example, ".Cut.Laser.Gas" with no cut
   /// head returns false, and any path outside ".Cut" returns false.
   /// </summary>
   public bool IsSubtreeValid( string path )
      {
      if( path=="" || path==".Cut" )
         return true;

      if( path.StartsWith( ".Cut." ) )
         {
         if( path.StartsWith( ".Cut.Layout" ) )
            return false;

         if( path.StartsWith( ".Cut.Output" ) )
            return false;

         if( mTech.Config.Machine.Cut==null && path.StartsWith( ".Cut.Laser" ) )
            return false;

         if( mTech.Config.Machine.Punch==null && path.StartsWith( ".Cut.Punch" ) )
            return false;

         return true;
         }

      return false;
      }
   public List<object> GetValues( SH sh )
      {
      // Only PCGenLaser, and only while the NotNormingDisplacement flag is clear, gets a value
      // list from the machine. Every other case returns null.
      if( sh == SH.PCGenLaser && !mTech.Config.LaserPage.ProcOptions.HasFlag( ELaserProcessOptions.NotNormingDisplacement ) )
         return mTech.Config.Machine.GetValues( sh );

      return null;
      }


   /// <summary>
   /// Route-around-holes and the machine tool both feed GetState's visibility answers, so editing
   /// either one redraws the sheaf UI.
   /// </summary>
   public void OnSheafModified( SH sh )
      {
      switch( sh )
         {
         case SH.PCRouteAroundHoles: // Route around holes
         case SH.LCMachine: // Machine tool
            Hub.RefreshSheafUI(); // show/hide component type
            break;
         }
      }


   /// <summary>
   /// EditLaserDB is offered only when a cut head exists. Separator and Cancel are always appended.
   /// </summary>
   void ShowRelated()
      {
      var all = new List<EGTag>();
      if( mTech.Config.Machine.Cut!=null )
         all.Add( EGTag.EditLaserDB );

      all.AddM( EGTag.Separator, EGTag.Cancel );

      var pick = UI.PickOne( all.ToArray() );

      if( pick==EGTag.EditLaserDB )
         BA.RunDialog( new LaserDBEditor( mTech.Config, false ) );
      }
   }
