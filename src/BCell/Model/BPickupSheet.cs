namespace Flux
{
	/// <summary>The blank lying flat on the pickup's shelf: for each piece of the model the transform from the model
	/// (fully bent) to the flat blank, and on to the cell.</summary>
	public class BPickupSheet
	{
		public BPickupSheet(BendTech tech, Matrix3 partXfm)
		{
			mFlat = tech.Ops.Count > 0 ? tech.Ops[0].GetPoseSheet(0) : null;
			XfmToMC = (tech.Model?.Baseplane?.InvXfm ?? Matrix3.Identity) * partXfm;
		}

		/// <summary>From the model's base plane (as modelled) to the cell: the flat drawing's frame laid on the shelf</summary>
		public Matrix3 XfmToMC { get; }

		/// <summary>The placement of a piece: unbent, then laid on the shelf</summary>
		public FPoseSheet.FPose this[Entity3 e]
		{
			get
			{
				var x = mFlat?[e].Xfm ?? Matrix3.Identity;
				return new FPoseSheet.FPose(x, x * XfmToMC);
			}
		}

		readonly FPoseSheet mFlat;
	}
}
