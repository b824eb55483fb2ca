namespace Flux
{
	/// <summary>A turnable gripper in a bend.</summary>
	public partial class BendOp
	{
		/// <summary>The gripper holds the part turned half a turn about its tip's Z in this bend (setting it turns the
		/// hold)</summary>
		public bool GripperSTurn
		{
			get => mGripperSTurn;
			set
			{
				if (value == mGripperSTurn) return;
				mGripperSTurn = value;
				GripperHoldXfm = Matrix3.Rotation(EAxis.Z, Math.PI) * GripperHoldXfm;
				Dirty(EBDirty.Op);
			}
		}
		bool mGripperSTurn;
	}
}
