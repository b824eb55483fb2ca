/*
 * Runs the part editor's bend view: activation sets up the command bar, builds the scene through
 * Refresh and watches tech property changes, and deactivation stores view state back on the tech.
 * HandleCmd dispatches command-bar commands such as settings, setup adding, manual sequencing,
 * code generation and measuring. KeyWatch adds Escape for measuring and an E-prefixed two-key
 * chord that selects proxies. BendAgentState snapshots the scene and the current frame so a later
 * activation can restore both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Flux
{
	class BendAgent : PartEditAgent
	{
		/// <summary>
		/// mTech is cached here and refreshed in Refresh, SwitchMachine and SwitchedMaterial
		/// because the part's BendTech can be replaced.
		/// </summary>
		public BendAgent( PartEditor edit ) : base( edit )
			=> mTech=mPart.BendTech;

		public override void Activate( bool active )
		{
			base.Activate( active );

			if( active )
			{
				SetCmds();
				CmdBar.SelectedCmd=ECmd.SimulationMode;
				mTech.Model.MarkFlexShared();

				Refresh( mTech.AgentState as AgentState );
				// UIDisplayed is set just below, so UserEdited is cleared only on the first
				// display of this tech.
				if( !mTech.UIDisplayed )
					mTech.UserEdited=false;
				// Gathers the NavTags of BCStages whose waypoints were reset into one CSV and
				// posts a single error naming them.
				var reset=mTech.Stages.OfType<BCStage>().Where( a => a.WaypointsReset ).Select( a => a.NavTag ).ToCSV();
				if( !reset.IsBlank() )
					BA.Post( () => FX.Out( EOut.Err, 4721.XL( reset ) ) );
				mTech.UIDisplayed=true;
			}
			else
			{
				Navigator.Display( null );
				// The state is saved before mScene is cleared so the next Refresh can reapply the
				// view and frame.
				if( mScene!=null )
					mTech.AgentState=new BendAgentState( mScene, mTech );
				// Pairs with the PWatch done at the end of Refresh.
				mTech.PUnwatch( OnTechPropChanged );
				mMeasure?.Detach();
				mMeasure=null;
				mScene=null;
			}
		}

		/// <summary>
		/// Builds a fresh snapshot on each call and gives null while no scene exists.
		/// </summary>
		public override AgentState State => mScene!=null ? new BendAgentState( mScene, mTech ) : null;
		public override Machine Machine => mTech.BMachine;
		public override IList<MCIndex> Machines => UI.GetMachines( Machine );

		/// <summary>
		/// Returns true when the command was handled here; unknown commands go to the base class.
		/// </summary>
		public override bool HandleCmd( ECmd cmd, object[] data )
		{
			var bm=mTech.BMachine;

			switch( cmd )
			{
			case ECmd.PartSettings:
				using( new CmdBarMode( cmd ) )
				{
					var tags=new EGTag[] { EGTag.OpSettings, EGTag.None, EGTag.MCSettings, EGTag.AppSettings, EGTag.Separator, EGTag.Cancel };
					// The slot at index 1 starts as None and shows PartSettings only off the shop
					// floor.
					tags[1]=Permit.ShopFloor ? EGTag.None : EGTag.PartSettings;
					var result=UI.PickOne( tags );

					switch( result )
					{
					case EGTag.PartSettings: using( new PropMemo( CmdBar.It, "SelectedCmd", cmd ) ) SheafEdit.Run( SheafEdit.EPreset.BendTech, mPart ); break;
					case EGTag.MCSettings:	using( new PropMemo( CmdBar.It, "SelectedCmd", cmd ) ) SheafEdit.Run( SheafEdit.EPreset.BendMachine, bm ); break;
					case EGTag.OpSettings:	BendSettingsDlg.Run( mTech ); break;
					// AppSettings returns false, reporting the command as not handled here.
					case EGTag.AppSettings:	return false;
					case EGTag.Cancel:		return true;
					}
				}
				break;

			case ECmd.AddSetup:
				DoAdd();
				break;

			case ECmd.SeqForward:
			case ECmd.SeqBackward:
				if( UI.ShiftPressed )
				{
					// The arithmetic flips direction: for SeqForward it yields SeqBackward-0, and
					// for SeqBackward it yields SeqBackward-(SeqBackward-SeqForward), i.e.
					// SeqForward. The bar button is swapped too.
					var opp=(ECmd)(ECmd.SeqBackward-(cmd-ECmd.SeqForward));
					var cmds=CmdBar.It.Cmds;
					cmds[cmds.IndexOf( cmd )]=opp;
					cmd=opp;
					CmdBar.SetCmds( cmds );
				}

				// Pressing the active sequencing command again ends manual sequencing, refreshes
				// flex K factors and sets an undo mark.
				if( cmd==CmdBar.SelectedCmd )
				{
					CmdBar.SelectedCmd=0;
					mTech.ManualSeqStage=null;
					mTech.UpdateFlexKFactors( false );		// Usually don't want this until we're done dialing
					mTech.UndoMark( 4903 );
				}
				else
				{
					// Starting sequencing puts forward on stage "F0" at the first op and backward
					// on "B0" at the last op.
					CmdBar.SelectedCmd=cmd;
					(var stage, var op)=cmd==ECmd.SeqForward ? ( "F0", mTech.Ops[0] ) :
										cmd==ECmd.SeqBackward ? ( "B0", mTech.Ops[^1] ) : ( null, null );
					mTech.Frame=mTech.Robotic ? new SFrame( 0, 0, 0 ) : new SFrame( mTech.Stages.IndexOf( op ) );
					mTech.ManualSeqStage=stage;
				}
				break;

			case ECmd.GenCode:
			case ECmd.GenCodeDirty:
				var outputs=mTech.Settings.Outputs;
				// Checks run in order and only the first failing one is reported: part saveable,
				// NC allowed, code destination set, report destination and template set.
				if( !mPart.Info.CannotSave )
				{
					if( !mTech.BMachine.IsNCAllowed )
						FX.Out( EOut.Code|EOut.Err, 1074 );
					else if( outputs.BendCodeDestination.IsBlank() )
						FX.Out( EOut.Code|EOut.Err, 1051 );
					else if( outputs.BendRepDestination.IsBlank() || outputs.BendRepTemplate.IsBlank() )
						FX.Out( EOut.Code|EOut.Err, 1052 );
					else
					{
						// With errors present, generation goes ahead only if the user answers Yes.
						var go=mTech.ErrorCount==0 || MsgBox.Display( MsgBox.EStyle.YesNo|MsgBox.EStyle.DefaultYes,
														622.XL(), 623.XL() )==MsgBox.EResult.Yes;
						if( go )
						{
							mEditor.CodeGenerated();
							using( new Hourglass() )
							{
								// Without BoostResp all outputs are generated; with it the part is
								// saved and the save is announced instead. CodeDirty is cleared
								// either way.
								if( mPart.Info.BoostResp.IsBlank() )
									mTech.GenAllOutputs( true );
								else
								{
									mPart.SaveFX( mPart.Info.FileName );
									mPart.Info.NotifyPartSaved( false, true );
								}
								mTech.CodeDirty=false;
							}
						}
						if( Debug.GetBool( EDbg.AutoRunBNC ) )
						{
							foreach( var output in mTech.Outputs.Where( a => a.Kind==ProgOutput.EKind.BNCCode ) )
							{
								// The temp file is deleted first so the IsFile check below
								// reflects only this pass.
								var tmp=Path.ChangeExtension( FX.TmpTestFile, ".txt" );
								if( !Directory.Exists( Path.GetDirectoryName( tmp ) ) )
									tmp=Path.ChangeExtension( BA.GetTempFileName(), ".txt" );
								BA.DeleteFile( tmp );
							
								// .jupidu and .gecco outputs are zip archives, so the program
								// entry is pulled out as UTF-8 text before being shown.
								if( output.OutputFile.EndsWith( ".jupidu" ) )
								{
									tmp=Path.ChangeExtension( tmp, ".json" );
									using var file=new ZipArchive( File.OpenRead( output.OutputFile ) );
									var entry=file.GetData( "BendingProgram\\mainbendingprogram.json" );
									File.WriteAllText( tmp, Encoding.UTF8.GetString( entry ) );
								}
								else if( output.OutputFile.EndsWith( ".gecco" ) )
								{
									var bnc=Path.ChangeExtension( tmp, ".bnc" );
									using( var file=new ZipArchive( File.OpenRead( output.OutputFile ) ) )
									{
										// First throws if the archive has no .bnc entry.
										var entry=file.GetData( file.Entries.First( a => a.Name.EndsWith( ".bnc" ) ).FullName );
										File.WriteAllText( bnc, Encoding.UTF8.GetString( entry ) );
									}
									new BNCReader( bnc ).Dump( tmp, true );
								}
								else if( output.OutputFile.EndsWith( ".bnc" ) )
									new BNCReader( output.OutputFile ).Dump( tmp, true );
								else if( output.OutputFile.EndsWith( ".mcb" ) )
									File.WriteAllText( tmp, Hub.MCBtoTXT( output.OutputFile ) );
								else
									tmp=output.OutputFile;
								if( tmp.IsFile() )
									FX.EditDoc( tmp );
							}
						}
					}
				}
				break;

			case ECmd.Measure:
				// Measure toggles, and the bar selection follows whether a Measure3D is attached.
				if( mMeasure==null )
				{
					mMeasure=new Measure3D( mTech.Model, EPartView.Bend );
					CmdBar.SelectedCmd=ECmd.Measure;
				} else
				{
					mMeasure.Detach();
					mMeasure=null;
					CmdBar.SelectedCmd=0;
				}
				break;

			case ECmd.CheckSetup:
				// Holding Shift or Ctrl leaves manual sequencing running while the check dialog
				// opens.
				if( !UI.ShiftPressed && !BA.CtrlPressed )
					StopSequencing();
				BHub.ClearSelection();
				using( new CmdBarMode( ECmd.CheckSetup ) )
					Hub.RunDialog( EDlg.Check, mPart );
				break;

			case ECmd.Handling:
				SheafEdit.Run( SheafEdit.EPreset.BendView, mPart );
				break;

			default:
				return base.HandleCmd( cmd, data );
			}
			return true;
		}
		
		/// <summary>
		/// Returns true when the key was consumed.
		/// </summary>
		protected override bool KeyWatch( System.Windows.Input.Key key )
		{
			if( key==System.Windows.Input.Key.Escape && mMeasure!=null )
			{
				HandleCmd( ECmd.Measure, null );
				return true;
			}

			// A first E only arms the chord; the next key is always consumed, even when it selects
			// nothing.
			if( key==System.Windows.Input.Key.E && !mSeenE )	{ mSeenE=true; return true; }

			if( mSeenE )
			{
				// E then E selects the sim stage, and W, R and G give proxies only for robotic
				// techs, otherwise null.
				object proxy=key switch {
						System.Windows.Input.Key.E => mTech.SimStage,
						System.Windows.Input.Key.P => mTech.SimOp.PunchMounts.FirstOrDefault(),
						System.Windows.Input.Key.D => mTech.SimOp.DieMounts.FirstOrDefault(),
						System.Windows.Input.Key.B => new BGSelectProxy( mTech, 0 ),
						System.Windows.Input.Key.W when mTech.Robotic => new BRobotRailProxy(),
						System.Windows.Input.Key.R when mTech.Robotic => new BRobotStrategyProxy( mTech.Cell ),
						System.Windows.Input.Key.G when mTech.Robotic => new BGripperProxy( mTech.Cell ),
						_ => null
					};
				mSeenE=false;
				if( proxy!=null )
					BHub.Selection=proxy;
				return true;
			}

			return false;
		}

		public override void Refresh( AgentState state )
		{
			// Unwatching the old tech first keeps repeated Refresh calls from leaving a stale or
			// doubled handler.
			mTech?.PUnwatch( OnTechPropChanged );
			mTech=mPart.BendTech;
			var bm=mTech.BMachine;
			var view=mTech.Settings.View;

			// On machines with the ACB laser, Realistic shading for it drops to Wire.
			if( bm.HasACBLaser && view.ShowBACBLaser==EShading.Realistic )
				view.ShowBACBLaser=EShading.Wire;
			BendMachine.UpdateVisibility( view, mTech.SimMechanism, bm, mTech.Cell );
			var bound=mTech.Bound;
			var model=MakeWrapperVM( new BendTechVM( mTech ) );
			mScene=new Scene( model, bound );

			if( state!=null )
			{
				if( !BA.Testing )
					state.ApplyTo( mScene );
			}
			else
			{
				// With no saved state the view uses a 1.25 zoom, and a posted call moves the frame
				// to the first op that isn't skipped.
				mScene.ZoomFactor=1.25;
				var first=mTech.Ops.FindIndex( a => !a.IsSkipped );
				if( first!=-1 && !BA.Testing )
					BA.Post( () => mTech.Frame=new SFrame( first, 0, 0 ) );
			}
			Lux.UIScene=mScene;
			mTech.PWatch( OnTechPropChanged );
			Navigator.Display( mTech );
		}

		public override void SwitchMachine( Machine mc )
		{
			// On the shop floor switching is blocked unless SFDelem is permitted and more than one
			// machine is installed.
			if( Permit.ShopFloor && (!Permit.SFDelem || DelemInit.InstalledMachines.Count==1) )
				return;
			// mTech and Skin change back only when the rebuild returns Ok.
			if( mc is BendMachine bm && bm!=mTech.BMachine )
			{
				mEditor.Skin=EPartView.Hidden;
				mPart.BendTech=null;
				BendMachine.Default=bm;

				if( mPart.DoSwitchToBending( 0, bm )==EResult.Ok )
				{
					mTech=mPart.BendTech;
					mEditor.Skin=EPartView.Bend;
				}
			}
		}

		public override void SwitchedMaterial()
		{
			mEditor.Skin=EPartView.Hidden;
			var bm=mPart.BendTech.BMachine;
			mPart.BendTech=null;
			// Rebuilds bending on the same machine with the Rematerialized flag.
			if( mPart.DoSwitchToBending( EDoFlags.Rematerialized, bm )==EResult.Ok )
			{
				mTech=mPart.BendTech;
				mEditor.Skin=EPartView.Bend;
			}
		}

		public static void LoadSetup( Window owner, BendTech tech, BendSetup oldSetup )
		{
			var dlg=new FileDialog( FileDialog.Mode.Open, FileDialog.EPath.FixSetups ) {
				Filters=new [] { "Bend Setup Files|*.bsetup", "BNC Code|*.bnc" },
				RenderThumbnail=OpenFileThumbnails.Render };
			if( dlg.Run( owner ) )
			{
				// A .bnc extension, in any case, loads through LoadFromBNC, while anything else
				// loads as a setup file. Every op using oldSetup is then moved to the new setup.
				var setup=dlg.FileName.EndsWithIC( ".BNC" ) ? BendSetup.LoadFromBNC( dlg.FileName, tech ) : BendSetup.Load( dlg.FileName );
				setup.Owner=tech;
				foreach( var op in tech.Ops.Where( op => op.Setup==oldSetup ) )
					op.DoAssignSetup( setup );
				tech.PFire( EProp.Panel );
				tech.UndoMark( 4900 );
			}
		}

		void DoAdd()
		{
			var op=mTech.SimOp;
			// Without a sim op nothing is offered.
			if( op==null )
				return;
			var entries=new List<EGTag>();
			if( !mTech.Robotic )		
				entries.Add( EGTag.NewSetup );
			entries.Add( EGTag.NewBMount );
			if( mTech.BMachine.IsTrumpf )
				entries.Add( EGTag.SetupFromFile );
			if( mTech.Robotic && !mTech.BMachine.IsConfigLocked )
				entries.AddM( EGTag.CellComponent );
			entries.AddM( EGTag.Separator, EGTag.Cancel );
			var result=UI.PickOne( entries.ToArray() );

			switch( result )
			{
			case EGTag.NewSetup:
				op.Setup=new BendSetup( mTech );
				mTech.UndoMark( 4899 );
				break;
			case EGTag.SetupFromFile:
				LoadSetup( BA.MainWin, mTech, op.Setup );
				break;
			case EGTag.NewBMount:
				{
					// A setup is created first if the op has none; dies are added before punches.
					op.Setup??=new BendSetup( mTech );
					result=UI.PickOne( new EGTag[] { EGTag.BPunch, EGTag.BDie, EGTag.BPunchAndDie, EGTag.Separator, EGTag.Cancel } );
					var mounts=new List<BendMount>();
					var center=op.Setup.IsCentered;
					int punches=0, dies=0;

					if( result is EGTag.BPunch or EGTag.BDie or EGTag.BPunchAndDie )
					{
						if( result is EGTag.BDie or EGTag.BPunchAndDie )
							mounts.Add( op.Setup.AddMount( BTool.EKind.Die, op, ref dies ) );
						if( result is EGTag.BPunch or EGTag.BPunchAndDie )
							mounts.Add( op.Setup.AddMount( BTool.EKind.Punch, op, ref punches ) );

						// I don't like doing this, but new users were running into "bend conflicts" because they selected bpunchanddie and there
						// was already a top die in the target station. So they'd get a punch on the other side, organize it, and the third mount
						// creation would fail. This way, if they want to create them on opposite sides in the 4B stand, they can do this in multiple steps
						if( result==EGTag.BPunchAndDie && mounts.Any() )
						{
							var group=op.Setup.StationGroups.FindIndex( a => a.Contains( mounts.First() ) );
							op.NStation=group;
						}
						// AddMount may give null, so nulls are dropped before selecting and
						// centering.
						mounts=mounts.NonNull().ToList();
						if( mounts.Count>0 )
						{
							if( center )
								op.Setup.DoCenter( true );
							BA.After( 100, () =>	// This is done so the UI doesn't have to switch chairs 3 times in a row
								BHub.Selection=mounts );
							// A punch or die span error unassigns the op's setup.
							if( op.ErrPunchSpan || op.ErrDieSpan )
								op.DoAssignSetup( null, -1 );
							mTech.UndoMark( 4901 );
						}

						// The counters come back through AddMount's ref arguments; a count of 1 or
						// 2 on either kind each posts its own error.
						if( (dies>0 || punches>0) )
						{
							if( punches==1 || dies==1 )
								FX.Out( EOut.Err, 3017 );
							if( (punches==2 || dies==2) )
								FX.Out( EOut.Err, 3018 );
						}
					}
				}
				break;

			case EGTag.CellComponent:
				{
					var cell=mTech.Cell;
					// First throws if the cell has nothing placeable.
					var comp=BCComponent.AutoPlace( cell, BCellItem.GetPlaceable( cell ).First() );
					cell.Components.Add( comp );
					mTech.UndoMark( 4902 );
					BHub.Selection=comp;
				}
				break;
			}
		}
		void OnTechPropChanged( object sender, EProp prop )
		{
			switch( prop )
			{
			// BendGrid needs a full rebuild, so the agent deactivates and reactivates.
			case EProp.Grading:
				SetCmds();
				break;
			case EProp.BendGrid:		// Trigger a refresh
				Activate( false );
				Activate( true );
				break;
			case EProp.Cursor:
				// Once ManualSeqStage goes blank, a still-selected sequencing button is cleared.
				if( mTech.ManualSeqStage.IsBlank() && CmdBar.SelectedCmd is ECmd.SeqForward or ECmd.SeqBackward )
					CmdBar.SelectedCmd=0;       // Turn off any sequencing progress box
				break;
			}
		}

		/// <summary>
		/// Viewer permits get a reduced bar. The sequencing button's direction and selection follow
		/// the prefix of ManualSeqStage, and 0 stands in for commands hidden in diagnostic mode.
		/// </summary>
		void SetCmds()
		{
			if( Permit.Viewer )
				CmdBar.SetCmds( new ECmd[] { ECmd.AppSettings, ECmd.Measure, ECmd.GoogleSearch,
											mTech.CodeDirty ? ECmd.GenCode : ECmd.GenCodeDirty, ECmd.Handling } );
			else
			{
				var stage=mTech.ManualSeqStage??"";
				CmdBar.SetCmds( new ECmd[] { ECmd.AppSettings, ECmd.FileProperties, ECmd.AddSetup,
											stage.StartsWith( "B" ) ? ECmd.SeqBackward : ECmd.SeqForward,
											ECmd.FileProperties, ECmd.Measure,
											mEditor.Diagnostic && mTech.Robotic ? 0 : ECmd.CheckSetup,
											mEditor.Diagnostic ? 0 : ECmd.GoogleSearch,
											ECmd.PartSettings,
											mTech.CodeDirty ? ECmd.GenCode : ECmd.GenCodeDirty,
											ECmd.FileProperties, ECmd.Report, ECmd.Handling,
											Permit.ShopFloor ? ECmd.ShopFloorDone : 0 } );
				if( stage.StartsWith( "F" ) )	CmdBar.SelectedCmd=ECmd.SeqForward;
				if( stage.StartsWith( "B" ) )	CmdBar.SelectedCmd=ECmd.SeqBackward;
			}
		}
		/// <summary>
		/// Re-sending the active sequencing command ends it via the toggle branch in HandleCmd;
		/// CheckSetup calls this only without Shift, so the direction swap isn't triggered.
		/// </summary>
		void StopSequencing()
		{
			if( CmdBar.SelectedCmd is ECmd.SeqForward or ECmd.SeqBackward )
				HandleCmd( CmdBar.SelectedCmd, null );
		}
		
		BendTech mTech;
		Measure3D mMeasure;
		/// <summary>
		/// Set by an E press and cleared by the following key.
		/// </summary>
		bool mSeenE;
	}

	/// <summary>
	/// Keeps the scene state plus the tech frame at capture time.
	/// </summary>
	class BendAgentState : AgentState
	{
		public BendAgentState( Scene scene, BendTech tech ) : base( scene )
			=> mFrame=tech.Frame;

		public override void ApplyTo( Scene scene )
		{
			base.ApplyTo( scene );
			// The frame goes onto the current editor's tech; with no current part only the scene
			// state is applied.
			var tech=PartEditor.Current?.Part.BendTech;
			if( tech!=null )
				tech.Frame=mFrame;
		}

		private readonly SFrame mFrame;
	}
}
