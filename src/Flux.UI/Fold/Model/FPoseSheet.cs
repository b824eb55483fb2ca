namespace Flux
{
	/// <summary>Where each piece of the sheet is while the part is partly folded: for each plane and bend the transform
	/// from the model (fully folded) to the pose, and on to the machine.</summary>
	public class FPoseSheet
	{
		/// <summary>The placement of one piece</summary>
		public record FPose(Matrix3 Xfm, Matrix3 XfmToMC);

		internal FPoseSheet(Dictionary<Entity3, FPose> poses) => mPoses = poses;

		/// <summary>The pose of a piece (the identity for a piece that is not part of the sheet)</summary>
		public FPose this[Entity3 e] => e != null && mPoses.TryGetValue(e, out var p) ? p : new FPose(Matrix3.Identity, Matrix3.Identity);

		public IEnumerable<Entity3> Entities => mPoses.Keys;

		/// <summary>The box of the posed sheet on the machine</summary>
		public Bound3 Bound => new(mPoses.SelectMany(a => a.Key.EnumMeshes().SelectMany(m => m.Pts).Select(p => p * a.Value.XfmToMC)));

		readonly Dictionary<Entity3, FPose> mPoses;
	}
}
