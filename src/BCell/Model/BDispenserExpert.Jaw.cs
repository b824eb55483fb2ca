namespace Flux
{
	/// <summary>The blank's heading on the dispenser and the jaw's on the blank.</summary>
	public partial class BDispenserExpert
	{
		/// <summary>The blank as it lies on the pickup's shelf</summary>
		public BPickupSheet GetPickupPoseSheet() => new(Cell.Tech, Cell.Pickup?.PartXfm ?? Matrix3.Identity);

		/// <summary>The jaw's heading on the shelf: the angle of the gripper's X axis as it holds the blank (radians)</summary>
		public double GetJawHeading2(BCPickup p)
		{
			var x = Vector3.XAxis * (p.GripperHoldXfm * p.PartRestXfm);
			return Math.Atan2(x.Y, x.X);
		}

		/// <summary>Turns the blank on the pickup's shelf about its middle by the heading given, back (radians): what lay at
		/// that heading in the cell comes to lie along X</summary>
		public void AlignPickupToHeading(double heading)
		{
			if (Cell.Pickup is not { } p) return;
			Turn(p, -heading);
		}

		/// <summary>Turns the blank on the shelf by quarter turns about its middle (a stage that is not the pickup
		/// keeps its blank as it is)</summary>
		public void NextHeading(IBSimStage stage, int quarters = 1)
		{
			if (stage is BCPickup p && quarters % 4 != 0) Turn(p, quarters * Math.PI / 2);
		}

		/// <summary>The dispenser's flip was changed: the blank lies on its other face (PartFlipped), gripped from the
		/// face now on top, and is laid again in the middle of the shelf</summary>
		public void BlankFlipped()
		{
			if (Cell.Pickup is not { } p) return;
			p.PartFlipped = p.DispenseFlip == true;
			Recompute(false);
		}

		/// <summary>The middle of the blank's outline in the flat part's frame</summary>
		Point3 Middle(BCPickup p) => BCellUtil.Outline(Cell.Tech) is { } o ? (Point3)o.Bound.Midpoint : Point3.Zero;

		void Turn(BCPickup p, double angle)
		{
			var mid = Middle(p) * p.PartRestXfm;
			p.PartRestXfm *= Matrix3.Rotation(mid, Vector3.ZAxis, angle);
			p.Dirty();
		}
	}
}
