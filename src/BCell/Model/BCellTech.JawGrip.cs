namespace Flux
{
	/// <summary>Whether a part held by the vacuum gripper could be moved by a jaw gripper instead.</summary>
	public enum EJawGripUsage
	{
		/// <summary>No jaw gripper of the cell takes it</summary>
		None,
		/// <summary>A jaw gripper takes it by its edge</summary>
		CanMove,
		/// <summary>A jaw gripper takes it only if it clamps near the part's middle (the flat is longer than the jaws'
		/// reach either side)</summary>
		CanMoveWithClamp,
	}

	public partial class BCellTech
	{
		/// <summary>Can a jaw gripper of the cell move a part of this flat size: the jaws must open over the sheet's
		/// thickness and hold its weight; parts whose shorter side passes twice the jaw's depth (its size in Y) need the
		/// clamp near the middle</summary>
		public EJawGripUsage IsJawGripPart(Vector2 flatSize)
		{
			double weight = BCellUtil.PartWeight(Tech);
			var jaws = Computer.GetGrippers().OfType<BJawGrip>()
				.Where(a => a.MaxOpening >= Tech.Thickness && a.GetPayload() >= weight).ToList();
			if (jaws.Count == 0) return EJawGripUsage.None;
			double shorter = Math.Min(flatSize.X, flatSize.Y);
			return jaws.Any(a => shorter <= 2 * a.Size.Y) ? EJawGripUsage.CanMove : EJawGripUsage.CanMoveWithClamp;
		}

		/// <summary>Brings the deposits in line with the deposit plan: a deposit for every part of the plan, none beyond
		/// it, each on a shelf (the first deposit's); true when nothing needed fixing; unless quiet, says what was fixed</summary>
		public bool SanityCheckDeposits(bool quiet)
		{
			int n = DPlan.Parts.Count, fixes = 0;
			foreach (var d in Deposits.Where(a => a.NDeposit >= n).ToList()) { Deposits.Remove(d); fixes++; }
			for (int i = 0; i < n; i++)
				if (!Deposits.Any(a => a.NDeposit == i)) { Deposits.Add(DPlan.Parts[i].MakeDeposit()); fixes++; }
			var shelf = Deposits.FirstOrDefault(a => a.Shelf != null)?.Shelf;
			foreach (var d in Deposits.Where(a => a.Shelf == null))
				if (shelf != null) { d.Shelf = shelf; fixes++; }
			if (fixes > 0)
			{
				CodeDirty();
				if (!quiet) FX.Out(EOut.Yellow, $"{fixes} deposit(s) corrected to match the deposit plan");
			}
			return fixes == 0;
		}
	}
}
