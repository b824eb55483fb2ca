namespace Flux
{
	/// <summary>The gripper as a component of the cell (on the robot's flange), its settings kept with it.</summary>
	public partial class BCellTech
	{
		/// <summary>The gripper's component (null: no gripper); rebuilt when the gripper is swapped, a cup gripper's cups
		/// made nodes of its mechanism (picked to edit them)</summary>
		public BCComponent GripperBC
		{
			get
			{
				if (Gripper == null) return mGripperBC = null;
				if (mGripperBC?.Item != Gripper)
				{
					mGripperBC = new BCComponent(this, Gripper, new CoordSystem(Point3.Zero));
					if (Gripper is BFlexiGripper f) f.UpdateCups(f.CupsAt(mGripperBC.Args));
					BCupGrip.UpdateCups(mGripperBC, mGripperBC.Mech, Pickup?.GripConfig, -1);
				}
				return mGripperBC;
			}
		}
		BCComponent mGripperBC;
	}
}
