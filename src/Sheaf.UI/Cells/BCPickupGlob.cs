/*
 * Builds the property panel, tooltip and drawing for a pickup stage in cells that do not use a jaw
 * gripper, or for any pickup while a tooltip is being built. Edits all go through the pickup's
 * PartRestXfm. Angle rotates that transform about its Z axis. Center, XPosition and YPosition move
 * its origin, measured from the shelf corner. FlipPickup combines both. After a change, the first
 * bend op's pickup pose is marked dirty, and angle changes also mark the first regrip's pickup
 * pose dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux;

[Glob(Draw = true)]
class BCPickupGlob : BCellGlob
{
	readonly BCPickup mPickup;
	/// <summary>
	/// NaN means not yet read. The first Angle read fills it from PartRestXfm, and later reads
	/// return the stored value instead of recomputing it.
	/// </summary>
	double mAngle = double.NaN;

	// Overhead:
	BCPickupGlob(BCPickup pickup) : base(pickup.Shelf.Owner, pickup) => mPickup = pickup;

	public static BCPickupGlob Make(BCPickup pickup)
	{
		// Jaw-gripper cells get null here unless a tooltip is being picked; BJawPickupGlob.Make
		// returns a glob only for that case.
		if ( !pickup.Cell.UsingJawGripper || Hub.PickingForTooltip )
			return new BCPickupGlob(pickup);
		return null;
	}

	public override void GetTips(List<GElement> set)
	{
		Header(EGTag.Pickup);
		Info(EGTag.Source, ((CellComponent)mPickup.Shelf).Item.Name);
		Info(EGTag.EditGripper, ((BCellItem)mPickup.Cell.Gripper).Name);
		Info(nameof(mPickup.GripperPlane), mPickup.GripperPlane);
		Info("GripXfm", mPickup.GripperHoldXfm.ToCS());
	}

	public override void GetUI(List<GElement> set)
	{
		// A pickup whose shelf item is a dispenser gets no editing controls here.
		if ( ((CellComponent)mPickup.Shelf).Item is BDispenser )
			return;
		Header(EGTag.Pickup);
		NumberPair(EGTag.PositionXY, "XPosition", -10000, +10000, 10, 4430, ",", EGTag.YPosition, "YPosition", -10000, +10000, 10, 4430, 2);
		Number(EGTag.Angle, "Angle", -2*Math.PI, +2*Math.PI, 5);
		CheckBox(EGTag.FlipPickup, "FlipPickup");
		if ( mPickup.GetStep(EBPhase.Release).RobotPose(1).WristUp )
			Button(EGTag.GripOtherSide, mPickup.GripOtherSide, 4386);
		AddMaskButton(mPickup, set);
		if ( mCell.HasPickupImages )
			Hyperlink(EGTag.Camera, new BCameraProxy(), 5047);
		set.Add(MakeHyperlink(mCell, EGTag.Waypoints));
		set.Add(MakeHyperlink(mCell, EGTag.RegripStn));
		var olb = mCell.Components.FirstOrDefault(a => a.Item is BGripper);
		Navigate(GNavigate.EDir.Up, EGTag.EditGripper, olb, 5037);
		AddNavPrevNextStages(set);
		Navigate(GNavigate.EDir.Down, EGTag.EditPallet, mPickup.Shelf, 5038);
		mTech.SimulateTo(mPickup, EBPhase.Restore, 1e-4);
	}

	protected override void OnTechPropChanged(object sender, EProp prop)
	{
		if ( prop == EProp.SimStageAlter )
			BHub.Selection = mTech.SimStage;
	}

	public override void OnDraw()
	{
		// The arrow starts at the shelf corner, raised by the pallet floor height when the shelf
		// holds a pallet, and ends at the part rest origin placed by the shelf transform.
		Vector3 o = (Vector3)mPickup.Shelf.Corner;
		if ( ((CellComponent)mPickup.Shelf).Item is BPallet pach )
			o += Geo.V3(0, 0, pach.FloorHeight);
		CoordSystem a = CoordSystem.World + mCell.CellOrigin + o;
		CoordSystem c = CoordSystem.World * mPickup.PartRestXfm * ((CellComponent)mPickup.Shelf).Xfm;
		BCellUtil.DrawShiftVector(a, c, 20);
	}

	double Angle
	{
		get
		{
			if ( double.IsNaN(mAngle) )
			{
				// This is the heading of the rest transform's X axis in the XY plane. For example,
				// an X axis mapped to (0,1,0) gives Atan2(1,0) = π/2.
				Vector3 v = Vector3.XAxis * mPickup.PartRestXfm;
				mAngle = Math.Atan2(v.Y, v.X);
			}
			return mAngle;
		}
		set
		{
			mAngle = value;
			UpdatePartRestXfm(mAngle);
		}
	}

	/// <summary>
	/// Keeps the rest origin and existing Z axis, turns X to the given heading, and takes the
	/// second axis from the product of Z and that new X.
	/// </summary>
	void UpdatePartRestXfm(double angle)
	{
		CoordSystem c = CoordSystem.World * mPickup.PartRestXfm;
		Vector3 up = Vector3.XAxis.Rotate(EAxis.Z, angle);
		Vector3 a = c.VecZ * up;
		CoordSystem cs = new CoordSystem(c.Org, up, a);
		mPickup.PartRestXfm = Matrix3.To(ref cs);
		mTech.Ops[0].Dirty(EBDirty.PickupPose);
		mTech.Cell.Regrips.FirstOrDefault()?.Dirty(EBDirty.PickupPose);
	}

	Point3 Center
	{
		get
		{
			Point3 o = mPickup.Shelf.Corner;
			Vector3 v = Point3.Zero * mPickup.PartRestXfm * ((CellComponent)mPickup.Shelf).Xfm - mCell.CellOrigin - o;
			return ((Point3)v).Round(1);
		}
		set
		{
			Point3 o = Center;
			// Moves by the distance between the old and new centers, along the direction
			// GetPartAdjustDir returns for that change. Going from (0,0) to (3,4) moves 5 units
			// along the direction returned for (3,4).
			mPickup.PartRestXfm *= Matrix3.Translation(mPickup.GetPartAdjustDir(value - o) * value.DistTo(o));
			mTech.Ops[0].Dirty(EBDirty.PickupPose);
			Redraw();
		}
	}

	bool FlipPickup
	{
		get => mPickup.PartFlipped;
		set
		{
			// Angle and Center must be read before PartFlipped changes the transform. Afterwards
			// the angle and X/Y are applied again so the part keeps its place and heading.
			double a = Angle;
			Point3 o = Center;
			mPickup.PartFlipped = value;
			UpdatePartRestXfm(a);
			XPosition = o.X;
			YPosition = o.Y;
		}
	}

	double XPosition
	{
		get => Center.X;
		set => Center = Geo.P3(value, Center.Y, Center.Z);
	}

	double YPosition
	{
		get => Center.Y;
		set => Center = Geo.P3(Center.X, value, Center.Z);
	}
}
