namespace Flux
{
	/// <summary>Moving a component clear of the others and within the robot's reach.</summary>
	public partial class BCComponent
	{
		/// <summary>Moves the component along the rail (X), 100 mm steps alternately right and left, to the nearest
		/// place its floor print overlaps no other floor component</summary>
		public void ShiftToAvoidCollision()
		{
			if (!IsOnFloor || Owner == null) return;
			var taken = Owner.Components.Where(a => a != this && a.IsOnFloor).Select(a => a.FloorBound).ToList();
			var org = CS.Org;
			for (int step = 0; step <= 200; step++)
			{
				double dx = (step % 2 == 0 ? 1 : -1) * ((step + 1) / 2) * 100;
				CS = CS.WithOrg(org + new Vector3(dx, 0, 0));
				var b = FloorBound;
				if (!taken.Any(t => t.XMin < b.XMax && b.XMin < t.XMax && t.YMin < b.YMax && b.YMin < t.YMax)) break;
			}
			PFire(EProp.Shape);
		}

		/// <summary>It stands on the far side of the robot's rail from the brake</summary>
		public bool IsSouth => Owner != null && FloorBound.Midpoint.Y < Owner.Arm.RailY;

		/// <summary>Moves the component along the rail so its middle lies within the robot's travel (axis X)</summary>
		public void AvoidRobotStrokeError()
		{
			if (Owner?.AxisLimits is not { Length: > 0 } lim) return;
			var b = FloorBound;
			double mid = (b.XMin + b.XMax) / 2, to = Math.Clamp(mid, lim[0].Min, lim[0].Max);
			if (to == mid) return;
			CS = CS.WithOrg(CS.Org + new Vector3(to - mid, 0, 0));
			PFire(EProp.Shape);
		}
	}
}
