namespace Flux
{
	/// <summary>Works out the holds of a cup gripper for runs of bends gripped on the same plane.</summary>
	public class RegripExpert(BCellTech cell)
	{
		public BCellTech Cell { get; } = cell;

		/// <summary>The hold for a run of bends (the ops share their grip source): the hold nearest the current one where
		/// every cup switched on lies on the part (2 mm clear of edges and holes), or the current one when there is none;
		/// dump: writes the run's plan (bends, plane, hold place and turn, cups off the part) to the output window;
		/// apply: sets the grip source's hold to it</summary>
		public Matrix3 ComputeGripXfm(IEnumerable<BendOp> ops, BCupGrip grip, bool dump, bool apply)
		{
			var list = ops?.ToList() ?? [];
			if (grip == null || list.Count == 0 || list[0].GripSource is not IGripSource src) return null;
			var xfm = grip.PlaceUsingNFP(Cell, src, 2) ?? src.GripperHoldXfm;
			if (dump)
			{
				var cs = xfm.ToCS();
				var old = src.GripperHoldXfm;
				src.GripperHoldXfm = xfm;
				int leaky = grip.GetLeakyCups(list[0], src, false, false).Count;
				src.GripperHoldXfm = old;
				FX.Out(EOut.Info, $"Bends {string.Join(",", list.Select(a => list[0].Tech.Ops.IndexOf(a) + 1))}: {grip.Name} on {src.GripperPlane?.ToString() ?? "-"}, " +
					$"at {cs.Org.X.ToS(1)},{cs.Org.Y.ToS(1)} turned {(Math.Atan2(cs.VecX.Y, cs.VecX.X) * 180 / Math.PI).ToS(1)}°, {leaky} cup(s) off the part");
			}
			if (apply) src.GripperHoldXfm = xfm;
			return xfm;
		}
	}

	public partial class BCellTech
	{
		/// <summary>Works out the cup gripper's holds for runs of bends</summary>
		public RegripExpert RegripExpert => mRegripExpert ??= new(this);
		RegripExpert mRegripExpert;
	}
}
