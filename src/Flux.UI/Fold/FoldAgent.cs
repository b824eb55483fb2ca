/*
 * Drives the part editor while it shows folding: activation sets the command bar, builds the scene
 * from the part's FoldTech in Refresh and watches the tech for property changes, and deactivation
 * stores the view state back into the tech and drops the scene and measure tool. HandleCmd handles
 * tool inventory, measuring, NC output and settings, and passes other commands to the base agent.
 * SaveNCWithUI is static so KB40Agent can reuse it. A change of machine or material discards the
 * FoldTech and rebuilds it through DoSwitchToFolding, then rereads mTech.
 */
using System.Windows.Input;

namespace Flux;

internal class FoldAgent : PartEditAgent
{
	/// <summary>
	/// Reread from mPart.FoldTech in Refresh, SwitchMachine and SwitchedMaterial, because those
	/// paths can replace the part's tech.
	/// </summary>
	FoldTech mTech;
	Measure3D mMeasure;

	public FoldAgent( PartEditor pe ) : base( pe )
	{
		mTech = mPart.FoldTech;
	}

	public override void Activate( bool active )
	{
		base.Activate( active );

		if( active )
		{
			SetCmds();
			// Restores the view state that the last deactivation stored in the tech.
			Refresh((AgentState)mTech.AgentState);
			if( !BA.Testing && mTech.Rotary )
				mTech.SimFrame = new FSimFrame((FSimStage)mTech.Loading);
			// The nudge is posted to run later instead of running inside activation.
			BA.Post( () => mTech.DoNudge() );
		}

		else
		{
			Navigator.Display( null );
			mTech.Active = false;
			mTech.PUnwatch( OnTechPropChanged );
			// The view state is taken from mScene before mScene is cleared, so this step must stay
			// ahead of the null assignment.
			mTech.AgentState = new AgentState(mScene);
			mMeasure?.Detach();
			mMeasure = null;
			mScene = null;
		}
	}

	public override bool HandleCmd( ECmd cmd, object[] data )
	{
		switch( cmd )
		{
		case ECmd.FoldTools:		FToolInventoryDlg.Edit( mTech.FMachine );
									// Every open part editor's FoldTech is told about the
									// inventory change, not only this one.
									foreach( var f in DocumentTab.It.AllEditors.OfType<PartEditor>().Select(a => a.Part.FoldTech).NonNull() )
										f.InventoryChanged();
									mTech.Redraw();
									break;

		// A second Measure detaches the tool, which makes the command a toggle; KeyWatch uses this
		// path for Escape.
		case ECmd.Measure:			if( mMeasure != null ) { mMeasure.Detach(); mMeasure = null; CmdBar.SelectedCmd = ECmd.None; }
									else { mMeasure = new Measure3D( mTech.Model, EPartView.Simulation );
										    CmdBar.SelectedCmd = cmd; }
									break;

		case ECmd.Save or ECmd.GenProgram:
									// Only after a successful save with the debug flag on is the
									// generated XML loaded and dumped for viewing; any failure
									// there is ignored.
									if( SaveNCWithUI(mTech) && Debug.GetBool( EDbg.FXView ) )
									{
										var s = mTech.Settings.Outputs;
										var p1 = FX.ExpandPath(s.FoldCodeDestination, mTech.FMachine.Id, mPart.DisplayName);
										var s2 = Path.Combine(p1, mPart.Info.RootFileName) + ".xml";
										try
										{
											var doc = System.Xml.Linq.XDocument.Load(s2);
											using( var sw = new StreamWriter("c:\\etc\\test.txt") )
												new FoldCodeDumper(doc).Dump( sw, mTech );
											FX.EditDoc("c:\\etc\\test.txt");
										}
										catch
										{
										}
									}
									break;

		case ECmd.Settings:			List< EGTag > gs = new List< EGTag >() { EGTag.PartSettings };
		                            gs.AddM( EGTag.MCSettings, EGTag.AppSettings, EGTag.Separator, EGTag.Cancel );
		                            var x = UI.PickOne( gs.ToArray() );
									// The ACB state is captured before the edit, so the navigator
									// is rebuilt only when the edit changed it.
									var ACBIsInstalled = mTech.ACBInstalled;
		                            void RedoFoldNavigator(bool oldAcb)
		                            {
			                            if( mTech.ACBInstalled != oldAcb )
			                            {
				                            Navigator.Display(null);
				                            Navigator.Display(mTech);
			                            }
		                            }
		                            switch( x )
		                            {
		                            case EGTag.PartSettings:
			                            mTech.Settings.ZBWConfig.Sanitize();
			                            using( new PropMemo( CmdBar.It, nameof( CmdBar.SelectedCmd ), cmd ) )
				                            if( SheafEdit.Run( SheafEdit.EPreset.FoldTech, mPart) )
				                            {
					                            RedoFoldNavigator( ACBIsInstalled );
				                            }
			                            break;

		                            case EGTag.MCSettings:
			                            mTech.FMachine.Settings.ZBWConfig.Sanitize();
			                            using( new PropMemo( CmdBar.It, nameof( CmdBar.SelectedCmd ), cmd ) )
				                            if( SheafEdit.Run( SheafEdit.EPreset.FoldMachine, mTech.FMachine ) )
				                            {
					                            RedoFoldNavigator( ACBIsInstalled );
				                            }

			                            break;

		                            case EGTag.AppSettings:
			                            // Returning false leaves this command unhandled by this
			                            // agent.
			                            return false;

		                            case EGTag.Cancel:
			                            return true;
		                            }
		                            break;

		default:					return base.HandleCmd( cmd, data );
		
		}

		return true;
	}

	public override void Refresh( AgentState state )
	{
		// The handler is removed from the old tech before the swap, so it is not left on a
		// replaced tech or added twice.
		mTech?.PUnwatch( OnTechPropChanged );
		mTech = mPart.FoldTech;

		var b = mTech.Bound;
		var model = MakeWrapperVM(new FoldTechVM(mTech));

		mScene = new Scene(model, b);
		// With no saved state, the scene opens at viewpoint (-60, 135).
		if( state != null )
			state.ApplyTo( mScene );
		else
			mScene.Viewpoint = new Viewpoint( -60, 135 );

		Lux.UIScene = mScene;

		mTech.PWatch( OnTechPropChanged );
		mTech.Active = true;
		Navigator.Display( mTech );
	}

	// returns true if we saved
	public static bool SaveNCWithUI( FoldTech tech )
	{
		// The checks run in order: an empty destination, a trial licence, a machine that does not
		// allow NC, then a confirmation when the tech has errors. True is returned only after
		// outputs are generated or the part is saved.
		var s1 = tech.Settings.Outputs;
		if( !string.IsNullOrWhiteSpace( s1.FoldCodeDestination ) )
		{
			if( Permit.Trial )
				FX.Out( EOut.Warning, 347, FX.AppName );
			else if( !tech.FMachine.IsNCAllowed )
				FX.Out( EOut.Error, 1074 );
			else
			{
				// Output goes ahead when there are no errors, or when the user answers Yes.
				var go = tech.ErrorCount == 0	||
						 MsgBox.Display(		MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultYes, 622.XL(),
											623.XL(),
											null) == MsgBox.EResult.Yes;
				if( go )
					using( new Hourglass() )
					{
						var p = tech.Owner;
						// A blank BoostResp generates all outputs; otherwise the part file is
						// saved instead.
						if( p.Info.BoostResp.IsBlank() )
							tech.GenAllOutputs( UI.AskBeforeOverwrite );
						else
						{
							p.SaveFX(p.Info.FileName, (ESaveFX)0);
							p.Info.NotifyPartSaved();
						}

						
						return true;
					}
			}
		}

		else
			FX.Out( EOut.Error, 1051 );

		return false;
	}

	protected override bool KeyWatch( Key key )
	{
		// Escape is consumed only while measuring, and ends the measure by reusing the toggle.
		if( key == Key.Escape && mMeasure != null )
		{
			HandleCmd( ECmd.Measure, null );
			return true;
		}

		return false;
	}

	public override Machine Machine => mTech.FMachine;
	public override IList< MCIndex > Machines => UI.GetMachines( Machine );

	public override void SwitchMachine( Machine mc )
	{
		// Acts only for a different FoldMachine while a tech exists.
		if( mc is FoldMachine fm && mTech != null && fm != mTech.FMachine )
		{
			mEditor.Skin = EPartView.Design;
			try
			{
				// Phase splits on pre-bend flexes are cleared before the tech is discarded, and
				// any exception there is ignored.
				mTech.Ops.Where( a => a.IsPreBend ).ForEach( a =>
				                                             {
					                                             a.Flexes.ForEach( b => b.PhaseSplits = null );
				                                             } );
			}
			catch { }

			// The default machine is set before the rebuild. The view stays on Design during the
			// rebuild and ends on Simulation, or on the first possible skin when no tech was
			// produced.
			mPart.FoldTech = null;
			FoldMachine.Default = fm;
			mPart.DoSwitchToFolding( EDoFlags.Project, fm );
			mTech = mPart.FoldTech;
			if( mTech == null ) mEditor.Skin = mEditor.PossibleSkins[0];
			else				mEditor.Skin = EPartView.Simulation;
		}
	}

	public override void SwitchedMaterial()
	{
		mEditor.Skin = EPartView.Design;
		mPart.FoldTech = null;
		// A material switch rebuilds with a null machine.
		mPart.DoSwitchToFolding( EDoFlags.Project, null );
		mTech = mPart.FoldTech;
		mEditor.Skin = EPartView.Simulation;
	}

	private void OnTechPropChanged( object sender, EProp prop )
	{
		if( prop == EProp.CodeDirty )
			SetCmds();

		if( prop == EProp.Progress )
			ToolTray.Update();
	}

	/// <summary>
	/// Save is shown while code is dirty and GenProgram otherwise; OnTechPropChanged reruns this on
	/// CodeDirty.
	/// </summary>
	private void SetCmds() => CmdBar.SetCmds( ECmd.AddFile, ECmd.Separator, ECmd.Measure, ECmd.Undo, ECmd.Settings,
												mTech.CodeDirty ? ECmd.Save : ECmd.GenProgram, ECmd.Separator,
												ECmd.FoldTools );
}
