namespace Flux
{
	public partial class BDepositExpert
	{
		/// <summary>Plans the stack again after an input changed (cause: its name, e.g. "GripXfm", for the trace): the plan
		/// refitted to the pallet, inclined drops at their gentlest pitch, the deposits' poses rebuilt</summary>
		public void Recompute(string cause)
		{
			System.Diagnostics.Trace.WriteLine($"Deposit plan recomputed: {cause}");
			Initialize();
			if (Cell.DPlan.Pattern is EBDeposit.Inclined or EBDeposit.InclinedPair) PitchForGentlerDrop();
			foreach (var d in Cell.Deposits) d.Dirty();
			Cell.Tech.CodeDirty = true;
		}
	}
}
