namespace Flux
{
	public partial class FPartCentering
	{
		/// <summary>The direction the part faces when it is carried off (radians): the last side's heading turned half
		/// round, plus the unloading turn (setting it sets that turn)</summary>
		public double UnloadHeading
		{
			get => Geo.NormalizeAngle(LastHeading + Math.PI + mTech.UnloadInfo.RotAngle);
			set => mTech.UnloadInfo.RotAngle = Geo.NormalizeAngle(value - LastHeading - Math.PI);
		}

		double LastHeading => mTech.LastSection?.Heading ?? Theta;

		/// <summary>The Y (machine) where the gripper leaves the part's hub when unloaded; setting it makes the
		/// unloading position the user's</summary>
		public double UnloadGripperY
		{
			get => mTech.UnloadInfo.HubThree.Org.Y;
			set
			{
				var info = mTech.UnloadInfo;
				info.ManualMode = true;
				info.HubYTarget = value;
				mTech.CodeDirty = true;
			}
		}
	}
}
