namespace Flux
{
	/// <summary>The part as modelled placed for a technology: for centring, set on the table by its base plane (the
	/// base plane's axes become the machine's, as in the flat drawing); otherwise left where it is modelled.</summary>
	public class PoseSheet
	{
		public enum ETech { Centering }

		public PoseSheet(Model3 model, ETech tech, bool onTable)
		{
			var b = model?.Baseplane;
			mToMC = onTable && b != null && tech == ETech.Centering ? b.InvXfm : Matrix3.Identity;
		}

		/// <summary>The placement of a piece: kept as modelled, then put on the table</summary>
		public FPoseSheet.FPose this[Entity3 e] => new(Matrix3.Identity, mToMC);

		readonly Matrix3 mToMC;
	}

	/// <summary>Handling sizes of the machines with a C-type rotor</summary>
	public static class FoldUtil7K
	{
		/// <summary>The Y of the part's hub when the side's last fold is done (0 if the side makes none)</summary>
		public static double HubYAtLastBend(FoldSection section) => section.Ops.LastOrDefault(a => !a.IsSkipped)?.HubAt1.Org.Y ?? 0;
	}
}
