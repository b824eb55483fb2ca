namespace Flux
{
	public partial class Part
	{
		/// <summary>Readies the part for the cell's gripper to be set anew (the gripper-application pass): the bending
		/// made if there is none yet (silently), its kept copy dropped (it no longer fits the cell) and every bend given a
		/// setup, so the cell's stages can be gathered for the new gripper</summary>
		public void PrepareToGAPModel()
		{
			BendTechMemo = null;
			if (DoSwitchToBending(EDoFlags.Silent) != EResult.OK) return;
			DoBendTooling(EDoFlags.Setup);
		}
	}
}
