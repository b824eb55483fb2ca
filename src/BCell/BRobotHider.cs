namespace Flux
{
	/// <summary>Hides the robot while a panel is open (to see the blank, the cups or the station under it) and shows it
	/// again as it was when disposed. KeepGripper: the gripper stays shown.</summary>
	public sealed class BRobotHider : IDisposable
	{
		public BRobotHider(BendTech tech, bool keepGripper)
		{
			mTech = tech;
			KeepGripper = keepGripper;
			mWasShown = tech.Settings.View.ShowBRobot;
			tech.Settings.View.ShowBRobot = EShading.Off;
			tech.PFire(EProp.Shape);
		}

		public bool KeepGripper { get; }

		public void Dispose()
		{
			if (mTech == null) return;
			mTech.Settings.View.ShowBRobot = mWasShown;
			mTech.PFire(EProp.Shape);
			mTech = null;
		}

		BendTech mTech;
		readonly EShading mWasShown;
	}
}
