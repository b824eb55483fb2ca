namespace Flux
{
	public partial class Part
	{
		/// <summary>Redoes the bending after an edit: with Tooling (or ForceRetool) tools are added to the bends' setups
		/// where a bend has none covering it, with Setup the bends without a setup get the first one, with Sequence the
		/// order is made anew unless it was set by hand (IsSequenceLocked); then every bend is rechecked.</summary>
		public void DoBendTooling(EDoFlags flags)
		{
			var tech = BendTech;
			if (tech == null) return;
			using (new DeferTechNotify(tech))
			{
				if (flags.HasFlag(EDoFlags.Setup) || flags.HasFlag(EDoFlags.Tooling))
				{
					var setup = tech.Setups.FirstOrDefault() ?? new BendSetup(tech);
					foreach (var op in tech.Ops.Where(a => a.Setup == null)) op.DoAssignSetup(op.PrebendOf?.Setup ?? setup);
				}
				if (flags.HasFlag(EDoFlags.Tooling) || flags.HasFlag(EDoFlags.ForceRetool))
					foreach (var op in tech.Ops.Where(a => a.PrebendOf == null))
					{
						if (!flags.HasFlag(EDoFlags.ForceRetool) && op.UsedPunch != null && op.UsedDie != null && !op.ErrPunchSpan && !op.ErrDieSpan) continue;
						op.TrySetup(op.Setup, -1, false, true);
					}
				foreach (var pre in tech.Ops.Where(a => a.PrebendOf != null))
					pre.DoAssignSetup(pre.PrebendOf.Setup, pre.PrebendOf.NStation);
				if (flags.HasFlag(EDoFlags.Sequence) && !tech.IsSequenceLocked) tech.AutoSequence();
				tech.CodeDirty = true;
			}
		}
	}
}
