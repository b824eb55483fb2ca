using System.Numerics;

namespace Flux
{
	/// <summary>Helpers of the robot cell: the part's outline, holes and weight, holds, error tips.</summary>
	public static partial class BCellUtil
	{
		/// <summary>Density of the sheet (kg/mm³) by material</summary>
		static double Density(string matl) => BendTech.Strength(matl).E switch { 70000 => 2.7e-6, 117000 => 8.9e-6, 100000 => 8.5e-6, _ => 7.85e-6 };

		/// <summary>The part's outer outline in the flat (the closed outline of largest area)</summary>
		public static Pline Outline(BendTech tech)
			=> tech.Dwg?.E2PlinesStd.Select(a => a.Pline).Where(a => a.IsClosed).OrderByDescending(a => a.Area).FirstOrDefault();

		/// <summary>The holes of the part in the flat (the closed outlines but the outer one)</summary>
		public static IEnumerable<Pline> Holes(BendTech tech)
		{
			var outer = Outline(tech);
			return tech.Dwg?.E2PlinesStd.Select(a => a.Pline).Where(a => a.IsClosed && a != outer) ?? [];
		}

		/// <summary>The part's weight (kg): its flat area less its holes, by thickness and density</summary>
		public static double PartWeight(BendTech tech)
			=> Outline(tech) is { } o ? (o.Area - Holes(tech).Sum(a => a.Area)) * tech.Thickness * Density(tech.MatlName) : 0;

		/// <summary>The hold on the given face of the flat part (+1 top, -1 bottom): the gripper's Z points into the
		/// face, its origin on it</summary>
		public static Matrix3 FaceHold(Matrix3 hold, int face, double thickness)
		{
			var cs = hold.ToCS();
			bool down = cs.VecZ.Z < 0;
			if (face >= 0 == down) { cs.Org = cs.Org with { Z = face >= 0 ? thickness : 0 }; return Matrix3.To(cs); }
			var flipped = new CoordSystem(cs.Org with { Z = face >= 0 ? thickness : 0 }, cs.VecX, -cs.VecY);
			return Matrix3.To(flipped);
		}

		/// <summary>The tooltip listing the errors (masked ones when not active)</summary>
		public static string RenderErrorTip(EBStatus state, EBCStatus cstate, bool active)
		{
			var names = Enum.GetValues<EBStatus>().Where(a => a != 0 && BitOperations.PopCount((ulong)a) == 1 && state.HasFlag(a)).Select(a => a.XL())
				.Concat(Enum.GetValues<EBCStatus>().Where(a => a != 0 && BitOperations.PopCount((ulong)a) == 1 && cstate.HasFlag(a)).Select(a => a.XL()));
			return (active ? "" : "(masked) ") + string.Join("\n", names);
		}
	}
}
