namespace Flux
{
	/// <summary>Where a jaw gripper's sled is in a stage.</summary>
	public abstract partial class BCStage
	{
		/// <summary>The jaw sled's shift along the gripper's X (mm): half the gripper's width to the side chosen (left
		/// negative), else to the side of the blank's middle from the hold; 0 for a gripper without a sled</summary>
		public double SledShift()
		{
			if (Cell.Gripper is not BJawGrip jaw) return 0;
			double half = jaw.Size.X / 2;
			if (SledLeft) return -half;
			if (SledRight) return half;
			if (this is not IGripSource src || BCellUtil.Outline(Tech) is not { } o) return half;
			var mid = (Point3)o.Bound.Midpoint * src.GripperHoldXfm.GetInverse();
			return mid.X < 0 ? -half : half;
		}
	}
}
