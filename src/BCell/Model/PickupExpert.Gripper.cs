namespace Flux
{
	public partial class PickupExpert
	{
		/// <summary>Sets the gripper on the blank at the pickup: the middle of the cups switched on (the gripper's
		/// footprint for a gripper without cups) over the middle of the blank's outline (the hold where the default hold
		/// stands if that is on no plane of the part), keeping the hold's heading and height</summary>
		public void PlaceGripperOnBlank()
		{
			var p = Cell.Pickup;
			if (p == null || Cell.Gripper is not { } g || BCellUtil.Outline(Cell.Tech) is not { } outline) return;
			var fp = g.FPBound;
			if (g is BCupGrip cg)
			{
				var cfg = p.GripConfig as BCupGripConfig;
				var on = new BCupGripConfig(cfg?.Name ?? "", cfg?.CupState, cfg?.CupType) { Gripper = cg }.FPBound;
				if (!on.IsEmpty) fp = on;
			}
			var now = (Point2)(fp.Midpoint * p.GripperHoldXfm);
			var d = outline.Bound.Midpoint - now;
			if (BCellUtil.PlaneUnder(Cell.Tech, p.GripperHoldXfm * Matrix3.Translation(new Vector3(d.X, d.Y, 0))) == null)
				d = (Point2)Cell.DefaultHold().ToCS().Org - (Point2)p.GripperHoldXfm.ToCS().Org;
			p.GripperHoldXfm *= Matrix3.Translation(new Vector3(d.X, d.Y, 0));
			p.GripperPlane = BCellUtil.PlaneUnder(Cell.Tech, p.GripperHoldXfm);
			p.Dirty();
		}
	}
}
