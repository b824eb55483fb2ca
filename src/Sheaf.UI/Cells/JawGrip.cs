/*
 * Provides the panel for a jaw gripper held by a pickup, regrip or op. It edits GripSrc's hold
 * through position, angle, swivel, sled slide and plane placement. In a pickup, choosing another
 * gripper stores its name in the owner's info dictionary and rebuilds the whole cell. Without a
 * pickup, a button instead cycles the dispenser heading. SetOnSurface and NextDir work through the
 * dispenser expert, then re-frame the view and refresh the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux;

[Glob(Draw = true)]
class BJawGripGlob : BGripperGlob
{
	readonly BJawGrip mGrip;

	#region Overhead

	BJawGripGlob(BCComponent comp) : base(comp) => mGrip = (BJawGrip)((CellComponent)comp).Item;

	public static BJawGripGlob Make(BCComponent comp)
	{
		// No glob is made while the simulated stage is a deposit.
		if ( comp.Owner?.Tech.SimStage is BCDeposit )
			return null;
		return ((CellComponent)comp).Item is BJawGrip ? new BJawGripGlob(comp) : null;
	}

	public static BJawGripGlob Make(BGripperProxy proxy) => Make(proxy.Cell.GripperBC);
	#endregion

	public override void GetTips(List<GElement> set) => GInfo.Multiple(set,
		EGTag.Gripper, ((BCellItem)mGrip).Name, EGTag.Weight, $"{((BGripper)mGrip).Weight} kg", EGTag.Payload, $"{((BGripper)mGrip).GetPayload(mCell.Settings)} kg");

	public override void GetUI(List<GElement> set)
	{
		Header(5005);
		if ( mPickup != null )
			Choices(EGTag.Name, "Gripper", "Grippers", true);
		else
			Button(EGTag.NextDir, NextDir);
		NumberPair(EGTag.PositionXY, "XPosition", -300, +300, 1, ",", EGTag.GripperY, "YPosition", -300, 300, 1, 4429, -1);
		Number(EGTag.Angle, "Angle", -2*Math.PI, +2*Math.PI, 5, 1);
		GButton b = Button(EGTag.SwivelJaw, DoFlip, 4501);
		// A gripper with a fixed neck cannot swivel its jaw.
		if ( mGrip.IsNeckFixed )
			b.Disable(4714);
		Button(EGTag.JSlide2, DoSlide, 4263);
		if ( BA.DeveloperMC && mOp == null )
		{
			BendOp op = (mRegrip != null) ? mRegrip.Op : mTech.Ops[0];
			// Developer-only, when not editing an op; uses the regrip's op if there is one, else
			// the first op.
			Button("Suction Dwg", () => ((BJawGrip)mCell.Gripper).CheckMaterial(op, GripSrc, true));
		}
		using ( new Expander(this, EGTag.Advanced, false, nameof(BJawGripGlob)) )
		{
			Button(EGTag.SetOnSurface, SetOnSurface);
			if ( mPickup != null )
				Button(EGTag.UseVacuumGrip, () => SwitchGripper(false), 4324);
			// Called with true only to decide whether to offer the button; the click calls it with
			// false to add the regrip.
			if ( BendOpGlob.AddRegrip(mOp, true) )
				Button(EGTag.AddRegrip, () => BendOpGlob.AddRegrip(mOp, false), 4259);
		}
		if ( mRegrip != null || mPickup != null )
			AddNavCurrentStage(Stage, set, GNavigate.EDir.Down);
		GotoFrame();
	}

	double Angle
	{
		get
		{
			// This is the heading of the gripper's X axis in the XY plane.
			Vector3 v = GripperCS.VecX;
			return Math.Atan2(v.Y, v.X);
		}
		set
		{
			CoordSystem cs = GripperCS;
			Vector3 up = Vector3.XAxis.Rotate(EAxis.Z, value);
			// As with the pickup angle, keeps origin and Z and turns X to the new heading.
			Vector3 fwd = cs.VecZ * up; 
			GripperCS = new CoordSystem(cs.Org, up, fwd);
		}
	}

	BJawGrip Gripper
	{
		get => (BJawGrip)mCell.Gripper;
		set
		{
			BHub.ClearSelection();
			var dict = mTech.Owner.Info.Dict;
			// JAWGRIPPER is set to "1" only for the rebuild when absent, and removed afterwards,
			// so that key ends as it began.
			dict["GRIPPER"] = ((BCellItem)value).Name;
			bool logged = dict.SafeGet("JAWGRIPPER") == "1";
			if ( !logged )
				dict["JAWGRIPPER"] = "1";
			using ( new PartEditor.TmpSkin(EPartView.Cell) )
			{
				// The cell is rebuilt from scratch: the memo is cleared, Z-bends are unflipped,
				// all routings and the cell are dropped, then the tech is processed again with
				// cell and simulation flags.
				mTech.Owner.BendTechMemo = null;
				mTech.Ops.Where(a => a.IsZBend).ForEach(a => a.IsFlipped = false);
				foreach ( var op in mTech.Ops )
					op.Routing = null;
				mTech.Cell = null;
				BendTooler.Process(mTech, EDoFlags.Cell|EDoFlags.Sim);
				mTech.PFire(EProp.Cell);
				mTech.CodeDirty = true;
				mTech.Redraw();
			}
			if ( !logged )
				dict.Remove("JAWGRIPPER");
		}
	}

	List<GChoiceItem> Grippers =>
		mCell.Computer.GetGrippers().OfType<BJawGrip>()
			.OrderBy(a => a.Name)
			.Select(a => new GChoiceItem(a.Name, a, true, (Func<object, object>)RenderTooltip))
			.ToList();

	static object RenderTooltip(object gripper)
	{
		var grp = (BJawGrip)gripper;

		string text =
			$"{EGTag.Name.XL()}|{grp.Name}\n" +
			$"{EGTag.Weight.XL()}|{grp.Weight} kg\n" +
			$"{EGTag.Payload.XL()}|{grp.GetPayload(FX.Settings.Bend.Cell)} kg\n";

		var panel = (System.Windows.Controls.StackPanel)Markdown.Render(text);
		// Renders the thumbnail at 1.5× the DPI scale; at scale 2 the 160×120 image gets a 480×360
		// bitmap.
		double scale = BA.DPIScale * 1.5;
		panel.Add(new System.Windows.Controls.Image
		{
			Width = 160,
			Height = 120,
			Margin = Geo.Thk(4),
			Stretch = System.Windows.Media.Stretch.Uniform,
			Source = grp.RenderThumbnail((int)(160*scale), (int)(120*scale), new Viewpoint(-60, 45)).Bitmap,
		});
		return panel;
	}

	void DoFlip()
	{
		mCell.DispenserExpert.FlipJaw(GripSrc);
		// The flip changes the gripper position, so the X/Y fields are refreshed.
		Glob.DataToScreen(EGTag.GripperX, EGTag.GripperY);
		GotoFrame();
	}

	void DoSlide()
	{
		if ( mOp != null )
		{
			var a = mOp.GripperArgs;
			// When editing an op, the slide just negates the first gripper argument, for example
			// 25 becomes −25.
			mOp.GripperArgs = a.SetItem(0, -a[0]);
		}
		else
		{
			var stage = (BCStage)GripSrc;
			// Swaps the sled side. If neither side is set, the side comes from the first step's
			// pose (the final step for a post-bend regrip): a negative first gripper argument
			// picks right, otherwise left.
			if ( stage.SledLeft )
			{
				stage.SledRight = true;
			}
			else if ( stage.SledRight )
			{
				stage.SledLeft = true;
			}
			else
			{
				var pose = stage.Steps[0].RobotPose(0);
				if ( mRegrip is { AtPostBend: true } )
					pose = stage.Steps.Final().RobotPose(0);
				if ( pose.GripperArgs[0] < 0 )
					stage.SledRight = true;
				else
					stage.SledLeft = true;
			}
			// Both the stage and its op are marked dirty so each recomputes.
			if ( stage is BCPickup pickup )
			{
				pickup.Dirty(EBDirty.Op);
				mTech.Ops[0].Dirty(EBDirty.Op);
			}
			else if ( stage is BCRegrip regrip )
			{
				regrip.Dirty(EBDirty.Op);
				regrip.Op.Dirty(EBDirty.Op);
			}
		}

		mTech.Redraw();
	}

	void NextDir()
	{
		// Tries at most three headings. For a regrip it stops at the first heading whose
		// flip-phase wrist origin has Y ≤ 0; without a regrip it advances once.
		for ( int i = 0; i < 3; ++i )
		{
			mCell.DispenserExpert.NextHeading((IBSimStage)GripSrc);
			if ( mRegrip == null )
				break;
			CoordSystem cs = mRegrip[EBPhase.Flip].RobotPose(1).WristCS;
			if ( cs.Org.Y <= 0 )
				break;
		}
		// Then swivels at most twice while the regrip still reports a gripper-part error.
		for ( int i = 0; i < 2 && mRegrip != null && mRegrip.ErrGripperPart; ++i )
			DoFlip();
		GotoFrame();
		Glob.Refresh();
	}

	void SetOnSurface()
	{
		// ??= reuses a picker already running. Each mouse event updates TargetPlane, and a click
		// ends picking.
		mPicker ??= new PickAPlane(4376, (ep, em, _) =>
		{
			TargetPlane = ep;
			if ( em is EMouse.LDown or EMouse.RDown )
			{
				StopPicking();
				var stage = mTech.SimStage;
				var src = GripSrc;
				// Picking the plane already in use changes nothing.
				if ( src.GripperPlane == ep )
					return;
				src.GripperPlane = ep;
				GotoFrame();
				var sheet = mTech.SimPoseSheet;
				GripSrc.GripperHoldXfm = mCell.DispenserExpert.PlaceGripperOnPlane(ep, sheet, GripSrc.GripperHoldXfm);
				// If the simulated stage no longer belongs to the tech after the change, the
				// selection is cleared instead of refreshing.
				if ( mTech.Stages.Contains(stage) )
					Glob.Refresh();
				else
					BHub.ClearSelection();
			}
		});
	}
}
