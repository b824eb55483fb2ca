/*
 * Provides the pickup panel for jaw-gripper cells taking blanks from a dispenser. It simulates to
 * the pickup phase and offers buttons to rotate the part, flip it and align a picked edge, all
 * applied through the cell's dispenser expert. Fine X/Y shifts write the pickup's DispenserShift.
 * AlignEdge starts a plane picker whose click callback reads mAlignY through zc, and StopPicking
 * disposes that picker.
 */
using System;
using System.Collections.Generic;

namespace Flux;

class BJawPickupGlob : BCellGlob
{
	readonly BJawGrip mJaw;
	readonly BCPickup mPickup;
	readonly BDispenserExpert mExpert;
	bool mAlignY;
	PickAPlane mPicker;

	// Overhead:
	BJawPickupGlob(BCPickup pickup) : base(pickup.Cell, pickup)
	{
		mJaw = (BJawGrip)pickup.Cell.Gripper;
		mPickup = pickup;
		mExpert = mCell.DispenserExpert;
	}

	public static BJawPickupGlob Make(BCPickup pickup)
	{
		if ( !pickup.Cell.UsingJawGripper )
			return null;
		return new BJawPickupGlob(pickup);
	}

	protected override void OnDetach()
	{
		// Disposes any running picker so its callback cannot fire after detach.
		StopPicking();
		base.OnDetach();
	}

	public override void GetUI(List<GElement> set)
	{
		mTech.SimulateTo(mPickup, EBPhase.Pickup);
		Header(EGTag.Pickup);
		Button(EGTag.RotatePart, NextDir);
		Button(EGTag.FlipPickup, FlipPart, 4544);
		Button(EGTag.AlignEdge, AlignEdge);
		using ( new Expander(this, EGTag.FinePosition, false) )
		{
			Number(EGTag.XShift, "XShift", -500, 500, 1);
			Number(EGTag.YShift, "YShift", -500, 500, 1);
		}
		Navigate(GNavigate.EDir.Up, EGTag.EditGripper, mCell.GripperBC, 5037);
		AddNavPrevNextStages(set);
		Navigate(GNavigate.EDir.Down, EGTag.EditDispenser, mPickup.Shelf);
	}

	double XShift
	{
		get => Shift.X;
		// Each setter rebuilds the whole vector, keeping the other component's current value.
		set => Shift = new Vector2(value, YShift);
	}

	double YShift
	{
		get => Shift.Y;
		set => Shift = new Vector2(XShift, value);
	}

	Vector2 Shift
	{
		get => mPickup.DispenserShift;
		set => mPickup.DispenserShift = value;
	}

	void AlignEdge()
	{
		EGTag tag = UI.PickOne(EGTag.AlignWithX, EGTag.AlignWithY, EGTag.Separator, EGTag.Cancel);
		// Only one picker runs at a time; Separator or Cancel do nothing.
		if ( (tag is EGTag.AlignWithX or EGTag.AlignWithY) && mPicker == null )
		{
			mAlignY = tag == EGTag.AlignWithY;
			mPicker = new PickAPlane(4376, (plane, mouse, pt3) =>
			{
				if ( mouse is EMouse.LDown or EMouse.RDown )
				{
					StopPicking();
					var expert = mCell.DispenserExpert;
					// Maps the click into plane coordinates, then takes the nearest segment of the
					// plane's first outline and maps its ends into the sheet's frame to get its
					// heading.
					var pt2 = (Point2)(pt3 * plane.InvXfm);
					Pline ln = plane.TrueShape[0];
					int n = ln.GetClosestSeg(pt2);
					var seg = ln[n];
					var sheet = expert.GetPickupPoseSheet();
					// Flip is true when the model handle's Z axis points down in the pickup sheet
					// frame.
					bool flip = (mTech.Model.HandleCS.VecZ * sheet.XfmToMC).Z < 0;
					Matrix3 axfm = plane.Xfm * sheet[(E3Thick)plane].XfmToMC;
					Point3 p0 = seg.A * axfm, p1 = seg.B * axfm;
					double segheading = ((Point2)p0).AngleTo((Point2)p1);
					double heading = zc(segheading, flip);
					expert.AlignPickupToHeading(heading);
					Glob.DataToScreen(EGTag.All);
				}
			});
		}

		double zc(double segheading, bool blankflipped)
		{
			var dispenser = mCell.Dispenser;
			var disp = (BDispenser)dispenser.Item;
			double a = segheading;
			// Adds π/2 when the chosen axis matches IsTurned90 (Y on a turned dispenser, or X on
			// an unturned one). Segment heading 0, align X, unturned, unflipped gives π/2.
			if ( mAlignY == dispenser.IsTurned90 )
				a += Math.PI/2;
			if ( blankflipped )
				a += Math.PI;
			if ( disp.Id is 2503 or 2504 )
				a += Math.PI;
			return Geo.NormalizeAngle(a);
		}
	}

	void FlipPart()
	{
		bool isup = false;
		// Uses the explicit flip if set. Otherwise a fixed-neck jaw takes it from the first flex
		// of the first op, and any other jaw assumes false; the result is then inverted.
		if ( mPickup.DispenseFlip != null )
			isup = mPickup.DispenseFlip.Value;
		else if ( mJaw.IsNeckFixed )
			isup = !mCell.Tech.Ops[0].Flexes[0].IsMountain;
		mPickup.DispenseFlip = !isup;

		double h = mExpert.GetJawHeading2(mPickup);
		mExpert.BlankFlipped();
		double a = Math.Abs(Math.Cos(h));
		// 0.7071 is cos 45°, so f is true when the jaw heading lies within 45° of the X axis; that
		// picks argument 0 instead of 2.
		bool f = a > 0.7071;
		mExpert.NextHeading(mPickup, f ? 0 : 2);
		Glob.DataToScreen(EGTag.All);
	}

	void NextDir()
	{
		mExpert.NextHeading(mPickup);
		mCell.Redraw();
		Glob.DataToScreen(EGTag.All);
	}

	void StopPicking()
	{
		mPicker?.Dispose();
		mPicker = null;
	}
}
