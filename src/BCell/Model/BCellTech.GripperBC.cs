namespace Flux
{
	/// <summary>The gripper as a component of the cell (on the robot's flange), its settings kept with it.</summary>
	public partial class BCellTech
	{
		/// <summary>The gripper's component (null: no gripper), one of the cell's components; rebuilt when the gripper is
		/// swapped, a cup gripper's cups made nodes of its mechanism (picked to edit them)</summary>
		public BCComponent GripperBC
		{
			get
			{
				if (mGripperBC?.Item != Gripper)
				{
					Components.Remove(mGripperBC);
					mGripperBC = Gripper == null ? null : new BCComponent(this, Gripper, new CoordSystem(Point3.Zero));
					if (mGripperBC == null) return null;
					if (Gripper is BFlexiGripper f) f.UpdateCups(f.CupsAt(mGripperBC.Args));
					BCupGrip.UpdateCups(mGripperBC, mGripperBC.Mech, Pickup?.GripConfig, -1);
					Components.Add(mGripperBC);
				}
				return mGripperBC;
			}
		}
		BCComponent mGripperBC;
	}
}
