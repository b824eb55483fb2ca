using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Flux {
  //
  // Start UnloadRotate
  //
  class
  UnloadRotateGlob : FoldGlob {

    FoldSection    mSection;
    FPartCentering mCenter;

    // x --
    public
    UnloadRotateGlob( UnloadRotateProxy proxy ) : base( proxy, proxy.Section.FTech ) {

      mSection = proxy.Section;
      mCenter  = mSection.FTech.Centering;

      mTech.SimFrame = new FSimFrame( mSection.Ops.Final()[ EFPhase.UnloadA ], 0 );
    }

    //
    // ^ FoldGlob
    //
    public override void
    GetUI( List< GElement > set ) {

      set.Add( new GTextBox( EGTag.UnloadRotate, this, "Rotate",  -180, 180, 90 ) );
      set.Add( new GTextBox( EGTag.UnloadGripDY, this, "GripDY",  -1500, 1500, 10 ) );
    }

    double
    Rotate {
      get { return Geo.NormalizeAngle( mCenter.UnloadHeading - mSection.Heading + Math.PI ); }
      set {
        mCenter.UnloadHeading = Geo.NormalizeAngle( value + mSection.Heading - Math.PI );
        Glob.DataToScreen( EGTag.UnloadGripDY );
        mTech.Redraw( rPick: true );
      }
    }

    double
    GripDY {
      get {  return mCenter.UnloadGripperY; }
      set {
        mCenter.UnloadGripperY = value;
        mTech.Redraw( rPick: true );
      }
    }

  }//UnloadRotateGlob
  //
  // End UnloadRotateGlob
  //

  class
  UnloadRotateProxy {
    public FoldSection Section;
  }//UnloadRotateProxy




  #region CAM support

  //
  // A GUI support class for CADTechs intended for cuttech
  //
  class
  CutAgent : ISheafEditFilter, ISheafEditListener {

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

      Bound2 bound = mTech.Bound;

      var vm = new CutTechShellVM( mTech );
      var scene = new Scene( makeWrapperVM?.Invoke( vm ) ?? vm, bound.InflatedL( bound.Diagonal / 20 ) ) { Picker2D = vm.Pick };
      ( (AgentState)mTech.AgentState )?.ApplyTo( scene );

      var navigator = CutNavigator.Display( mTech );
      navigator.VModel = vm;


      BHub.ClickOnEmptySpace += vm.OnEmptyClick;

      return scene;
    }


    public
    void
    Deactivate( Scene scene ) {

      CutNavigator.Display( null );

      mMeasure?.Detach();
      mMeasure = null;

      BHub.ClickOnEmptySpace = null;

      mTech.AgentState = new AgentState( scene );
    }


    public
    ECmd[]
    GetCmds() {
      return new ECmd[]{ ECmd.Info, ECmd.Export, ECmd.Edit, ECmd.View, GetTechCmd(), ECmd.Style };
    }

    public
    ECmd
    GetTechCmd() {

      //C 107 default
      var cmd = ECmd.ToolingBarLaserEdit;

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

      case SH.Export_HoleRouteClearance:
      case SH.Export_RouteAroundHoles:
        return mTech.Config.SettingsLaserSeq.RouteAroundHoles
          ? Sheaf.EState.Active
          : Sheaf.EState.Inactive;

      case SH.Export_ScrapMinApp:
      case SH.Pilots_FirstPilotDepth:
      case SH.Pilots_PilotIndexing:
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
          if( tag != EGTag.Cancel )
            BHub.Selection = null;

          switch( tag ) {

          case EGTag.CutSettings:

            using( new PropMemo( CmdBar.It, nameof( CmdBar.SelectedCmd ), cmd ) ) { // crash trace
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
              var diag = new SheafEdit( mc.FullSettings, 798, mc.Name, mc, SheafEdit.ESpActions.RestoreMachineDefaults ) {
                StartAt = typeof( CutCAMSettings )
              };
              var edit = diag;
              edit.Run();
              //
              // Save only if modified
              //
              if( edit.Modified ) {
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

          break;
        }//using
      }//case Export

      case ECmd.ToolingBarLaser: {
        ShowRelated();
        break;
      }

      //C 108
      case ECmd.ToolingBarLaserEdit: {
        using( new CmdBarMode( ECmd.ToolingBarLaserEdit ) ) {
          if( mTech.Config.Machine.Cut != null ) {
            var diag = new LaserDBEditor( mTech.Config );
            BA.RunDialog( diag );
          }
        }

        break;
      }

      case ECmd.Info: {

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


  /// <summary>LaserDB sheaf</summary>
  class
  LaserDBPageSettings : Sheaf {

    readonly LaserDBPage
    mPage;

    public
    LaserDBPageSettings( LaserDBPage page ) : base( page ) {
      mPage = page;
    }

    [GroupNomAttribute( 17 )]
    public bool
    InnerCCW { get { return GetB( SH.LaserProcess_InnerCCW ); } set { Set( SH.LaserProcess_InnerCCW, value ); } }

    public bool
    OuterCCW { get { return GetB( SH.LaserProcess_OuterCCW ); } set { Set( SH.LaserProcess_OuterCCW, value ); } }

    // Orientation when pierce as bit field. Each bit specifies CCW (1) or CW (0)
    [Skip]
    public short[]
    PierceOrient { get { return Get< short[] >( SH.LaserProcess_PierceOrient ); } set { Set( SH.LaserProcess_PierceOrient, value ); } }

    // Method used to select CW or CCW
    public EChooseCCBy
    ChooseCCBy { get { return Get< EChooseCCBy >( SH.LaserProcess_ChooseCCBy ); } set { Set( SH.LaserProcess_ChooseCCBy, value ); } }

    [Skip]
    public bool
    ConstPower { get { return GetB( SH.LaserProcess_ConstPower ); } set { Set( SH.LaserProcess_ConstPower, value ); } }

    public ELaserProcessSeq
    LaserProcessSeq { get { return Get< ELaserProcessSeq >( SH.LaserProcess_LaserProcessSeq ); } set { Set( SH.LaserProcess_LaserProcessSeq, value ); } }

    // (lenunit) Part pierce dist to start stitch cutting
    [ Length, Range( 0, 200, 1 ) ]
    public float
    StitchCutDist { get { return GetF( SH.LaserProcess_StitchCutDist ); } set { Set( SH.LaserProcess_StitchCutDist, value ); } }

    // Specifies whether lead should approach over the calculated center or from the perimeter and at an angle
    [GroupNomAttribute( 18 )]
    public bool
    ApproachOverCenter { get { return GetB( SH.LaserProcess_ApproachOverCenter ); } set { Set( SH.LaserProcess_ApproachOverCenter, value ); } }

    [GroupNomAttribute( 6054 )]
    public bool
    CornerDwell { get => GetB( SH.Motion_CornerDwell ); set => Set( SH.Motion_CornerDwell, value ); }

    [Time, Range( 0, 100, 0.1 )]
    public float
    CornerDwellTime { get => GetF( SH.Motion_CornerDwellTime ); set => Set( SH.Motion_CornerDwellTime, value ); }

    [GroupNomAttribute( 11 ), Length, Range( 0.1, 10, 0.1 )]
    public float
    WirejointWidth { get { return GetF( SH.WireJoint_WirejointWidth ); } set { Set( SH.WireJoint_WirejointWidth, value ); } }

    [Length, Range( 10, 2000, 10 ), Skip]
    public float
    WirejointSpacing { get { return GetF( SH.WireJoint_WirejointSpacing ); } set { Set( SH.WireJoint_WirejointSpacing, value ); } }

    [GroupNomAttribute( 4 )]
    [Length, Range( 0, 50, 0.5 )]
    public float
    PartGap { get { return GetF( SH.LaserProcess_PartGap ); } set { Set( SH.LaserProcess_PartGap, value ); } }

    // (mm) Scrap appearance length traversing scrap gap (grid)
    [ Length, Range( 0, 999, 0.5 ) ]
    public float
    ScrapGridAppLength { get { return GetF( SH.LaserProcess_ScrapGridAppLength ); } set { Set( SH.LaserProcess_ScrapGridAppLength, value ); } }

    [Skip]
    public ECLCSequence
    CLCSequence { get { return Get< ECLCSequence >( SH.LaserProcess_CLCSequence ); } set { Set( SH.LaserProcess_CLCSequence, value ); } }

    [Skip, Length]
    public float
    CLCOvercut { get { return GetF( SH.LaserProcess_CLCOvercut ); } set { Set( SH.LaserProcess_CLCOvercut, value ); } }
  }//LaserDBPageSettings






  /// <summary>Settings used per LaserCondition</summary>
  class
  LaserConditionSettings : Sheaf {

    readonly LaserCondition
    mCond;

    [ GroupNomAttribute( 16 ), Ordered ]
    public EAppType[]
    ApproachTypes {
      get {
        var v = Get< EAppType[] >( SH.App_ApproachType );
        if( v == null || v.Length == 0 ) {
          v = new EAppType[]{ EAppType.Straight };
          Set( SH.App_ApproachType, v );
        }
        return v;
      }
      set { Set( SH.App_ApproachType, value ); }
    }

    [Length, Range( 0, 100, 0.1 )]
    public float
    AppLength { get { return GetF( SH.App_AppLength ); } set { Set( SH.App_AppLength, value ); } }

    [Length, Range( 0, 25, 0.1 )]
    public float
    AppRadius { get { return GetF( SH.App_AppRadius ); } set { Set( SH.App_AppRadius, value ); } }

    [Degree, Range( -90, 90, 1 )]
    public float
    AppAngle { get { return GetF( SH.App_AppAngle ); } set { Set( SH.App_AppAngle, value ); } }

    // Scale applied to an entire lead, used in conjunction with ReducedAppTriggerVal to trigger lead trim
    [Percent, Range( 0, 1, 0.05 )]
    public float
    ReducedApp { get { return GetF( SH.App_ReducedApp ); } set { Set( SH.App_ReducedApp, value ); } }

    // Length of approach segment prior to the quick-switch to HighCond
    [Length, Range( 0, 20, 0.5 )]
    public float
    PreCutLength { get { return GetF( SH.App_PreCutLength ); } set { Set( SH.App_PreCutLength, value ); } }

    // Stop the beam after completing appraoch and resume when pierce starts
    public bool
    DwellAfterApproach { get { return GetB( SH.App_DwellAfterApproach ); } set { Set( SH.App_DwellAfterApproach, value ); } }


    /// Escape lead length
    [Length, Range( 0, 100, 0.1 )]
    public float
    EscLength { get { return GetF( SH.App_EscLength ); } set { Set( SH.App_EscLength, value ); } }

    [Length, Range( 0, 25, 0.1 )]
    public float
    EscRadius { get { return GetF( SH.App_EscRadius ); } set { Set( SH.App_EscRadius, value ); } }

    [Degree, Range( -90, 90, 1 )]
    public float
    EscAngle { get { return GetF( SH.App_EscAngle ); } set { Set( SH.App_EscAngle, value ); } }

    [GroupNomAttribute( 18 )]
    public EPierce
    Pierce { get { return Get< EPierce >( SH.App_Pierce ); } set { Set( SH.App_Pierce, value ); } }

    [Skip]
    public string
    PierceTool { get { return GetS( SH.App_PierceTool ); } set { Set( SH.App_PierceTool, value ); } }

    [Skip]
    public float
    PierceToolLie { get { return GetF( SH.App_PierceToolLie ); } set { Set( SH.App_PierceToolLie, value ); } }

    // Lead must not intersect a contour circumscribed this rad around a hole
    [Length]
    public float
    NoPierceZone { get { return GetF( SH.App_NoPierceZone ); } set { Set( SH.App_NoPierceZone, value ); } }

    [Length, Skip]
    public float
    PowerPierceDist { get { return GetF( SH.App_PowerPierceDist ); } set { Set( SH.App_PowerPierceDist, value ); } }

    // Offset from a lead to a part contour
    [Length]
    public float
    MinDistFromAppBaseToCorner { get { return GetF( SH.App_MinDistFromAppBaseToCorner ); } set { Set( SH.App_MinDistFromAppBaseToCorner, value ); } }

    // Angles above this constitute a corner
    [GroupNomAttribute( 6054 ), Degree, Range( 0, 180, 1 )]
    public float
    NoCornerProcAngle { get => GetF( SH.Motion_NoCornerProcAngle ); set => Set( SH.Motion_NoCornerProcAngle, value ); }

    public ECornerDetours
    CornerDetours { get => Get< ECornerDetours >( SH.Motion_CornerDetours ); set => Set( SH.Motion_CornerDetours, value ); }

    public DRange
    CornerRoundingRadius { get => Get< DRange >( SH.Motion_CornerRoundingRadius ); set => Set( SH.Motion_CornerRoundingRadius, value ); }

    public DRange
    CornerLoopingRadius { get => Get< DRange >( SH.Motion_CornerLoopingRadius ); set => Set( SH.Motion_CornerLoopingRadius, value ); }
  }//LaserConditionSettings

  #endregion CAM support
}//Flux
