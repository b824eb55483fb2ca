namespace Flux
{
	/// <summary>Redoing parts of a bending after a change.</summary>
	public partial class BendTooler
	{
		/// <summary>Redoes what flags name: Sequence orders the bends anew, Cell chooses the cell's gripper again (the
		/// one the part names first) and puts the holds back on the centre, Sim gathers the stages anew and rebuilds the
		/// simulation</summary>
		public static void Process(BendTech tech, EDoFlags flags)
		{
			if (tech == null) return;
			if (flags.HasFlag(EDoFlags.Sequence)) tech.AutoSequence();
			if (flags.HasFlag(EDoFlags.Cell)) tech.Cell?.Computer.AutoTool(false, true);
			if (flags.HasFlag(EDoFlags.Sim)) tech.ResetStages();
			tech.Validate();
		}
	}
}
