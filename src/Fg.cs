/*
 * CutAgent links one FlatTech to the GUI for cut tooling. Activate builds a Scene around a new
 * CutTechShellVM, shares that view model with the cut navigator and hooks the empty-click handler.
 * Deactivate undoes those hooks and stores the scene state back into the tech, so the next
 * Activate can reapply it. In between, HandleCmd routes tooling bar commands to settings editors,
 * tooling and recompute actions, the laser database editor and a measuring overlay kept in
 * mMeasure. As sheaf filter and listener it decides which settings are shown or editable, based on
 * the machine's cut and punch units.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Flux {


  #region CAM support

  //
  // A GUI support class for CADTechs intended for cuttech
  //
  class
  CutAgent : ISheafEditFilter, ISheafEditListener {

    /// <summary>
    /// Set once by the constructor; every config, drawing, step and settings access goes through
    /// this tech.
    /// </summary>
    FlatTech
    mTech;

    public
    CutAgent( FlatTech tech ) {
      mTech = tech;
    }

    public
    FlatTech Tech { get { return mTech; } }

    public
    Part
    Part { get { return mTech.Dwg.Owner; } }

    public
    NestPart
    NestPart { get; set; }

    // o --

    public
    Scene
    Activate( Func< VModel, VModel > makeWrapperVM ) {

      // The scene bound is inflated by one twentieth of the diagonal, so a diagonal of 200 passes
      // 10 to InflatedL.
      Bound2 bound = mTech.Bound;

      var vm = new CutTechShellVM( mTech );
      // If makeWrapperVM is null or returns null, the shell view model itself becomes the scene's
      // model; picking always goes through vm.Pick.
      var scene = new Scene( makeWrapperVM?.Invoke( vm ) ?? vm, bound.InflatedL( bound.Diagonal / 20 ) ) { Picker2D = vm.Pick };
      ( (AgentState)mTech.AgentState )?.ApplyTo( scene );

      // The navigator and the scene share the same view model instance.
      var navigator = CutNavigator.Display( mTech );
      navigator.VModel = vm;


      // Deactivate clears this event by assigning null, which drops every subscriber, not only
      // this one.
      BHub.ClickOnEmptySpace += vm.OnEmptyClick;

      return scene;
    }


    public
    void
    Deactivate( Scene scene ) {

      // Counterpart to the Display call in Activate, passing null instead of the tech.
      CutNavigator.Display( null );

      // An open measuring overlay is detached so it does not outlive the scene.
      mMeasure?.Detach();
      mMeasure = null;

      BHub.ClickOnEmptySpace = null;

      // Saved here and reapplied through ApplyTo on the next Activate.
      mTech.AgentState = new AgentState( scene );
    }


    public
    ECmd[]
    GetCmds() {
      // The tooling slot depends on the machine, via GetTechCmd.
      return new ECmd[]{ ECmd.Info, ECmd.Export, ECmd.Edit, ECmd.View, GetTechCmd(), ECmd.Style };
    }

    public
    ECmd
    GetTechCmd() {

      //C 107 default
      var cmd = ECmd.ToolingBarLaserEdit;

      // Only a machine with both punch and cut units gets the ToolingBarLaser menu. Otherwise the
      // button opens the laser database editor directly, which does nothing when Cut is null.
      if( mTech.Config.Machine.Punch != null && mTech.Config.Machine.Cut != null )
        cmd = ECmd.ToolingBarLaser;

      return cmd;
    }


    //
    // ^ interface ISheafEditFilter
    //
    public
    Sheaf.EState
    GetState( SH sh ) {

      // Keys not listed here defer to the machine's own GetState.
      switch( sh ) {

      case SH.Motion_CornerDwell:
      case SH.Motion_CornerDwellTime:
      case SH.Motion_CornerRoundingFeed:
      case SH.Motion_CornerLoopingFeed:
          return Sheaf.EState.Active;

      case SH.App_PreCutPower:
      case SH.App_DwellTime:
      case SH.App_InnerCCW:
      case SH.App_OuterCCW:
      case SH.App_PierceOrient:
      case SH.App_ApproachFeed:
        return Sheaf.EState.Hidden;

      case SH.Export_RouteAroundHoles:
        return Sheaf.EState.Active;

      // The clearance is editable only while routing around holes is switched on.
      case SH.Export_HoleRouteClearance:
        return mTech.Config.SettingsLaserSeq.RouteAroundHoles
          ? Sheaf.EState.Active
          : Sheaf.EState.Inactive;

      case SH.Export_ScrapMinApp:
      case SH.Pilots_FirstPilotDepth:
      case SH.Pilots_PilotIndexing:
        // Comparing with true makes a missing LaserPage count as no vaporization support, giving
        // Inactive.
        return mTech.Config.LaserPage?.SupportsVaporization == true
          ? Sheaf.EState.Active
          : Sheaf.EState.Inactive;

      default:
        return mTech.Config.Machine.GetState( sh );
      }
    } // GetState

    public
    bool
    IsSubtreeValid( string path ) {

      // The root and ".Cut" are kept, and so is any ".Cut." subtree unless its laser or punch
      // branch lacks that unit. For example, ".Cut.Punch.Tools" with Punch null is rejected, and
      // ".Cutter" is rejected because it lacks the dot.
      if( path == "" || path == ".Cut" )
        return true;

      if( path.StartsWith( ".Cut." ) ) {

        // No laser settings on e.g. a simple punching system
        if( mTech.Config.Machine.Cut == null && path.StartsWith( ".Cut.Laser" ) )
          return false;

        if( mTech.Config.Machine.Punch == null && path.StartsWith( ".Cut.Punch" ) )
          return false;

        return true;
      }

      return false;
    }


    // Below shouldn't occur
    public string  GetName(SH sh) { return null; }
    public bool  GetRange(SH sh, ref double min, ref double max) { return false; }
    public List< object >  GetValues(SH sh) { return null; }

    #region Tooling bar

    public
    bool
    HandleCmd( ECmd cmd, object[] a ) {

      // The navigator collapses before any command, including ones this method does not handle.
      CutNavigator.Collapse();

      switch( cmd ) {

      //
      // Settings
      //
      case ECmd.Edit: {
        using( new CmdBarMode( cmd ) ) {
          var tag = UI.PickOne(
            EGTag.CutSettings,
            EGTag.MCSettings,
            EGTag.AppSettings,
            EGTag.Separator,
            EGTag.Cancel
          );
          // Any pick other than Cancel clears the selection, including AppSettings, which then
          // reports the command as unhandled.
          if( tag != EGTag.Cancel )
            BHub.Selection = null;

          switch( tag ) {

          case EGTag.CutSettings:

            using( new PropMemo( CmdBar.It, nameof( CmdBar.SelectedCmd ), cmd ) ) { // crash trace
              // Passing this as the filter makes GetState and IsSubtreeValid govern which cut
              // settings appear.
              var diag = new SheafEdit( mTech.Config.Settings, 799, mTech.Dwg.Owner?.DisplayName, this, SheafEdit.ESpActions.Profiles ) {
                StartAt = typeof( CutCAMSettings )
              };
              var edit = diag;
              edit.Run();
              if( edit.Modified )
                mTech.Modified = true;
            }
            return true;

          case EGTag.MCSettings:

            using( new PropMemo( CmdBar.It, nameof( CmdBar.SelectedCmd ), cmd ) ) {

              var mc = mTech.Config.Machine;
              // Here the machine itself acts as the filter for its full settings.
              var diag = new SheafEdit( mc.FullSettings, 798, mc.Name, mc, SheafEdit.ESpActions.RestoreMachineDefaults ) {
                StartAt = typeof( CutCAMSettings )
              };
              var edit = diag;
              edit.Run();
              //
              // Save only if modified
              //
              if( edit.Modified ) {
                // The machine's settings file is rewritten only after a modifying edit, then the
                // configuration change is broadcast.
                using( var stream = BA.OpenWrite( "mc:" + mc.Id + "/settings.curl" ) )
                using( var writer = new System.IO.StreamWriter( stream ) )
                  mc.FullSettings.Save( writer, true );

                Hub.ConfigChanged();
              }
            }
            return true;

          case EGTag.AppSettings:
            return false;

          case EGTag.Cancel:
            return true;
          }
          return true;
        }//using
      }//case Settings

      case ECmd.DisplaySettings: {
        using( new CmdBarMode( ECmd.DisplaySettings ) )
          new SheafEdit( mTech.DisplaySettings, 6002 ).Run();

        break;
      }

      case ECmd.Style: {
        //
        // Toggle the state which isn't really a "bar" state
        //
        mTech.DisplaySettings.ShowSequenceLines = !mTech.DisplaySettings.ShowSequenceLines;
        break;
      }


      case ECmd.Export: {
        using( new CmdBarMode( ECmd.Export ) ) {
          var tag = UI.PickOne(
            EGTag.AutoToolDropTooling,
            EGTag.AutoTool,
            EGTag.RecomputeCutSequence,
            EGTag.RecomputeRouting,
            EGTag.Separator,
            EGTag.Cancel
          );
          switch( tag ) {

          case EGTag.AutoTool:
          case EGTag.AutoToolDropTooling:
            // The drawing is prepared before tooling runs, and DropTooling is added only for the
            // drop-tooling choice.
            Part.Dwg.PrepareForCAM();
            var flags = EDoFlags.Zero;
            if( tag == EGTag.AutoToolDropTooling )
              flags |= EDoFlags.DropTooling;
            Part.DoCutTooling( flags );
            return true;

          case EGTag.RecomputeCutSequence:
            mTech.SequenceDirty();
            return true;

          case EGTag.RecomputeRouting:
            mTech.RoutingDirty();
            return true;

          case EGTag.Cancel:
            return true;
          }

          // Separator and any other result fall through to the handled return.
          break;
        }//using
      }//case Export

      case ECmd.ToolingBarLaser: {
        ShowRelated();
        break;
      }

      //C 108
      case ECmd.ToolingBarLaserEdit: {
        // Without a cut unit the command does nothing but still counts as handled.
        using( new CmdBarMode( ECmd.ToolingBarLaserEdit ) ) {
          if( mTech.Config.Machine.Cut != null ) {
            var diag = new LaserDBEditor( mTech.Config );
            BA.RunDialog( diag );
          }
        }

        break;
      }

      case ECmd.Info: {

        // Info toggles the overlay. The first call builds a drawing from trace cuts and scrap cut
        // paths, skipping other step types, and the next call detaches it.
        if( mMeasure == null ) {

          var drawing = new Drawing2();
          foreach( var step in mTech.AllSteps ) {

            if( step is TraceCut trace ) {
              drawing.Entities.Add( new E2Pline( trace.Trace ) );

            } else if( step is ScrapCut scrap ) {

              foreach( var path in scrap.Paths ) {
                drawing.Entities.Add( new E2Pline( new Pline( path.Pts ) ) );
              }
            }
          }

          mMeasure = new Measure2D( drawing );

          CmdBar.SelectedCmd = ECmd.Info;
        }
        else {
          mMeasure.Detach();
          mMeasure = null;

          CmdBar.SelectedCmd = ECmd.Undefined;
        }
        break;
      }

      default:
        return false; // nobody handled it
      }

      return true; // somebody handled it
    }//HandleCmd


    public
    bool
    HandleKey( System.Windows.Input.Key key ) {

      // Escape closes an open overlay by reusing the Info toggle, which ignores the argument
      // array.
      if( key == System.Windows.Input.Key.Escape && mMeasure != null ) {
        HandleCmd( ECmd.Info, null );
        return true;
      }

      else
        return false;

    }


    //
    // v ISheafEditListener (tooling)
    //
    public
    void
    OnSheafModified( SH sh ) {

      // Only the current machine setting triggers a refresh; other keys are ignored.
      switch( sh ) {

      //
      // To be updated when LaserPage changes (rate, gas profiles)
      //
      case SH.Machine_Current:
        Hub.RefreshSheafUI();
        break;

      }
    }




    //
    // Opens a diag that lists favorites with regards to the laser machine
    //
    void
    ShowRelated() {

      var options = new List< EGTag >();

      // Without a cut unit the menu offers only the separator and Cancel.
      if( mTech.Config.Machine.Cut != null )
        options.Add( EGTag.EditLaserDB );

      options.AddM( EGTag.Separator, EGTag.Cancel );
      var tag = UI.PickOne( options.ToArray() );
      if( tag == EGTag.EditLaserDB ) {
        var diag = new LaserDBEditor( mTech.Config );
        BA.RunDialog( diag );
      }
    }


    //
    // Measurer
    //
    #region Measuring

    Measure2D
    mMeasure;

    #endregion Measurer

    #endregion Tooling bar
  } // End CutAgent



  #endregion CAM support
}//Flux
