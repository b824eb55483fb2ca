namespace Flux
{
	/// <summary>The part posed at the frame shown, and a marker on one of its planes.</summary>
	public partial class BendTech
	{
		/// <summary>The pieces posed at the frame shown (XfmToMC places them on the brake); null without a bend shown</summary>
		public FPoseSheet SimPoseSheet
			=> SimOp is { } op && SimStep is { } step ? op.GetPoseSheet(step.TurnAngle(Frame.Lie).LieOn(op.StartTurnAngle, op.EndTurnAngle)) : null;

		/// <summary>Outlines a plane of the part (its outer loop on both faces) as posed at the frame shown</summary>
		public void DrawPlaneMarker(E3Plane plane)
		{
			if (plane == null || plane.TrueShape.Length == 0) return;
			var xfm = plane.Xfm * (SimPoseSheet?[plane].XfmToMC ?? Matrix3.Identity);
			Lux.Color = Color32.Orange;
			foreach (double z in new[] { 0, plane.Thickness })
				Lux.Draw(EDraw.LineLoop, plane.TrueShape[0].Nodes.Select(a => new Point3(a.X, a.Y, z) * xfm));
		}
	}
}
