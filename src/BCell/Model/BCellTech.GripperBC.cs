namespace Flux
{
	/// <summary>The gripper as a component of the cell (on the robot's flange), its settings kept with it.</summary>
	public partial class BCellTech
	{
		/// <summary>The gripper's component (null: no gripper), one of the cell's components; rebuilt when the gripper is
		/// set (Gripper; the cup panel swaps its item instead), a cup gripper's cups made nodes of its mechanism (picked to edit them)</summary>
		public BCComponent GripperBC => mGripperBC;
		BCComponent mGripperBC;

		void SetGripper(BGripper g)
		{
			if (mGripperBC?.Item == g) return;
			Components.Remove(mGripperBC);
			mGripperBC = g == null ? null : new BCComponent(this, g, new CoordSystem(Point3.Zero));
			if (mGripperBC == null) return;
			if (g is BFlexiGripper f) f.UpdateCups(f.CupsAt(mGripperBC.Args));
			BCupGrip.UpdateCups(mGripperBC, mGripperBC.Mech, Pickup?.GripConfig, -1);
			Components.Add(mGripperBC);
		}
	}
}
