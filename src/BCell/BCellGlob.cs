#nullable enable

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Flux
{
	public abstract class BCellGlob : Glob
	{
		/// <summary>
		/// mTech is read once from cell.Tech and not re-read later.
		/// </summary>
		protected BCellGlob( BCellTech cell, object editing ) : base( editing ) =>
			mTech = ( mCell = cell ).Tech;

		protected override void OnAttach()
		{
			mTech.PWatch( OnTechPropChanged );
			// Picking for a tooltip leaves the simulation position untouched.
			if( !Hub.PickingForTooltip )
			{
				// Restore simulation display to a previous state if this is the same stage
				bool restored = false;

				var stage = mTech.SimStage;
				// Restores only when the stage is the one last snapshotted and less than 2 seconds
				// have passed, so a stale snapshot never moves a different stage.
				if( stage == mLastStage && DateTime.Now < mLastTime + TimeSpan.FromSeconds( 2 ) )
					restored = mTech.SimulateTo( mLastPhase, mLastLie );

				// Show a straightened bend instead of regripping during editing
				if( !restored && stage is BCRegrip )
					mTech.SimulateTo( EBPhase.BStart, 1.0 );
			}
		}
		/// <summary>
		/// Pairs with PWatch in OnAttach.
		/// </summary>
		protected override void OnDetach() =>
			mTech.PUnwatch( OnTechPropChanged );
		protected virtual void OnTechPropChanged( object? sender, EProp prop )
		{
		}

		// Workaround for restoring simulation state when rebuilding the model
		protected void Snapshot()
		{
			mLastStage = mTech.SimStage;
			mLastPhase = mTech.SimStep.Phase;
			mLastLie   = mTech.Frame.Lie;
			mLastTime  = DateTime.Now;
		}
		/// <summary>
		/// These fields are static, so one snapshot is shared by every instance and outlives the
		/// instance that took it.
		/// </summary>
		private static DateTime		mLastTime;
		private static IBSimStage?	mLastStage;
		private static EBPhase		mLastPhase;
		private static double		mLastLie;

		/// <summary>
		/// Any other tag throws BadCaseException.
		/// </summary>
		public static GHyperlink MakeHyperlink( BCellTech cell, EGTag tag ) => tag switch
		{
			EGTag.Waypoints	=> new GHyperlink( tag, new BRobotRailProxy() ){ ToolTip = 4278 },
			EGTag.RegripStn	=> new GHyperlink( tag, new BRegripStn.Proxy( cell ) ){ ToolTip = 4427 },
			EGTag.RobotBend	=> new GHyperlink( tag, new BRobotStrategyProxy( cell ) ){ ToolTip = 4248 },
			_				=> throw new BadCaseException( tag ),
		};

		protected void AddNavPrevNextStages( List<GElement> set )
		{
			set.Add( new GNavigate( GNavigate.EDir.Prev, EGTag.Prev,
				() => mTech.GotoStage( -1 ) ){ ToolTip = 4434 } );	// "Selects the previous stage in the simulation or editor"
			set.Add( new GNavigate( GNavigate.EDir.Next, EGTag.Next,
				() => mTech.GotoStage( +1 ) ){ ToolTip = 4435 } );	// "Selects the next stage in the simulation or editor"
		}

		public static void AddNavCurrentStage( ISimStage stage, List<GElement> set, GNavigate.EDir dir = GNavigate.EDir.Down )
		{
			// Stages not listed map to EGTag.None and add nothing.
			var (tag, ttip, name) = stage switch
			{
				BendOp op	=> (EGTag.EditBend, 4438/*Open Edit window*/,
							$"{4437.XL()/*Bend*/} #{op.SeqNo + 1}"), // bend editing action can change sequence number
				BCPickup	=> (EGTag.EditPickup2, 4436/*Pickup location*/, null),
				BCDeposit	=> (EGTag.EditDeposit, 4439/*Open Edit window*/,
							5001.XL()/*Deposit Point*/ + " " + stage.NavTag),
				BCRegrip	=> (EGTag.EditRegrip, 5058/*Edit Regrip*/, 
							5002.XL()/*Regrip station*/ + " " + stage.NavTag),
				_			=> (EGTag.None, 0, null),
			};
			if( tag != EGTag.None )
			{
				var n = new GNavigate( dir, tag, stage );
				if( ttip != 0 ) n.ToolTip = ttip;
				if( name != null ) n.Name = name;
				set.Add( n );
			}
		}

		// Error handling

		private const EBStatus	ErrorStates		= (EBStatus)227428515767630847L;
		private const EBCStatus	ErrorCStates	= (EBCStatus)22489326277361599L;

		protected void AddMaskButton( IBSimStage stage, List<GElement> set )
		{
			// Do not mask/unmask errors during regrip motion work, only when selecting as part of bend
			if( stage is BCRegrip r && r.DuringBend )
				return;

			var state = Stage.State & ErrorStates;
			var cstate = Stage.CState & ErrorCStates;

			object tip;
			// Any error left after masking gets the mask button, never unmask as well.
			if( state != 0 || cstate != 0 )
			{
				tip = BCellUtil.RenderErrorTip( state, cstate, true );
				set.Add( new GButton( EGTag.MaskError, () => MaskErrors(true) ) { ToolTip = tip } );
			}
			else // Unmasked errors?
			{
				var rawState = stage.RawState & ErrorStates;
				var rawCState = stage.CRawState & ErrorCStates;
				// No visible errors but a raw state that differs means some errors are masked, so
				// offer unmask.
				if( state != rawState || cstate != rawCState )
				{
					tip = BCellUtil.RenderErrorTip( rawState, rawCState, false );
					set.Add( new GButton( EGTag.UnmaskError, () => MaskErrors(false) ) { ToolTip = tip } );
				}
			}
		}

		protected IBSimStage Stage => mTech.SimStage;
		/// <summary>
		/// Marks code dirty and refreshes before firing Modified, so listeners see the new mask
		/// state.
		/// </summary>
		private void MaskErrors( bool mask )
		{
			Stage.MaskErrors( mask ); // Apply to exclusion list
			mTech.CodeDirty = true; // Need new exclusion code for regrip
			Refresh();
			PartEditor.Current?.PFire( EProp.Modified );	// yellow bars shifted
		}

		protected BCellTech	mCell;
		protected BendTech	mTech;
	}
}
