namespace Flux
{
	/// <summary>The face and the plane of the part a hold grips.</summary>
	public static partial class BCellUtil
	{
		/// <summary>The face of the flat part a hold grips: +1 the top (the gripper's Z points down into it), -1 the bottom</summary>
		public static int HoldFace(Matrix3 hold) => hold.ToCS().VecZ.Z < 0 ? 1 : -1;

		/// <summary>The placement of a plane of the part in the flat (from the plane's coordinates to the flat part's)</summary>
		public static Matrix3 PlaneToFlat(BendTech tech, E3Plane plane)
			=> tech.Ops.Count > 0 ? plane.Xfm * tech.Ops[0].GetPoseSheet(0)[plane].Xfm : plane.Xfm;

		/// <summary>The placement of a plane's handle frame in the flat (the flat's own frame without a plane); onMaterial:
		/// its middle on the plane's material (a jaw gripper's), else in its outline</summary>
		public static Matrix3 HandleToFlat(BendTech tech, E3Plane plane, bool onMaterial = false)
			=> plane == null ? Matrix3.Identity : plane.ToHandle(onMaterial) * plane.InvXfm * PlaneToFlat(tech, plane);

		/// <summary>A hold on the flat part as a hold on the bent part in its model's frame (moved with the plane it grips)</summary>
		public static Matrix3 BentHold(BendTech tech, Matrix3 hold)
			=> PlaneUnder(tech, hold) is { } plane ? hold * PlaneToFlat(tech, plane).GetInverse() * plane.Xfm : hold;

		/// <summary>The plane of the part under a hold's origin in the flat (null if it stands on none); onMaterial: on the
		/// plane's material (a jaw gripper's hold), else in its outline (a cup gripper's: its cups are checked themselves)</summary>
		public static E3Plane PlaneUnder(BendTech tech, Matrix3 hold, bool onMaterial = false)
		{
			var org = hold.ToCS().Org;
			foreach (var plane in tech.Model?.Planes ?? [])
			{
				if (plane.TrueShape.Length == 0) continue;
				var p = org * PlaneToFlat(tech, plane).GetInverse();
				if (onMaterial ? plane.Holds(new Point2(p.X, p.Y)) : plane.TrueShape[0].QContains(new Point2(p.X, p.Y))) return plane;
			}
			return null;
		}

		/// <summary>Sets the hold on its face's level and takes the plane it now stands on (onMaterial: as PlaneUnder); true if the plane changed</summary>
		public static bool NormalizeGripPlane(IGripSource src, BendTech tech, bool onMaterial)
		{
			src.GripperHoldXfm = FaceHold(src.GripperHoldXfm, HoldFace(src.GripperHoldXfm), tech.Thickness);
			var plane = PlaneUnder(tech, src.GripperHoldXfm, onMaterial);
			if (plane == null || plane == src.GripperPlane) return false;
			src.GripperPlane = plane;
			return true;
		}
	}
}
