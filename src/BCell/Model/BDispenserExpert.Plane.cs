namespace Flux
{
	/// <summary>Putting the gripper on a plane of the part.</summary>
	public partial class BDispenserExpert
	{
		/// <summary>The hold (in the flat part's frame) moved to the middle of a plane (its handle), heading kept, on the
		/// plane's face turned toward the robot (in front of the brake, -Y) as the part is posed in sheet</summary>
		public Matrix3 PlaceGripperOnPlane(E3Plane plane, FPoseSheet sheet, Matrix3 hold)
		{
			if (plane == null || plane.TrueShape.Length == 0) return hold;
			var org = Point3.Zero * BCellUtil.HandleToFlat(Cell.Tech, plane, Cell.UsingJawGripper);
			var normal = (Vector3.ZAxis * plane.Xfm * (sheet?[plane].XfmToMC ?? Matrix3.Identity)).Normalized();
			int face = normal.Y <= 0 ? 1 : -1;
			var cs = hold.ToCS();
			return BCellUtil.FaceHold(Matrix3.To(new CoordSystem(org, cs.VecX, cs.VecY)), face, Cell.Tech.Thickness);
		}
	}
}
