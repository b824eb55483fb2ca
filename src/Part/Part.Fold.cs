namespace Flux
{
	/// <summary>The part's panel-bending technology.</summary>
	public partial class Part
	{
		/// <summary>The fold technology (null until the part is switched to folding)</summary>
		public FoldTech FoldTech { get; set; }

		/// <summary>Makes the fold technology on the machine fm (else the default fold machine) unless there is one
		/// (always with ForceRetool): the model is made from the drawing if need be. Failed (no technology) if there
		/// is no fold machine, no sheet-metal model or no bend to fold; Cancel if there is no model and the drawing cannot be folded.</summary>
		public EResult DoSwitchToFolding(EDoFlags flags = EDoFlags.None, FoldMachine fm = null)
		{
			fm ??= FoldTech?.FMachine;
			DoSwitchTo3D(flags | EDoFlags.Silent);		// a flat edited since the model was folded: its model, whose folding is made anew
			if (FoldTech != null && !flags.HasFlag(EDoFlags.ForceRetool))
				return EResult.OK;
			fm ??= FoldTech?.FMachine ?? FoldMachine.Default;
			if (fm == null)
			{
				if (!flags.HasFlag(EDoFlags.Silent)) FX.Out(EOut.Error, "There is no panel bender installed.");
				return EResult.Failed;
			}
			if (Model == null && !DoFoldTo3D(flags | EDoFlags.Silent))
				return EResult.Cancel;
			bool flat = Model.Baseplane != null && !Model.Baseplane.Windward.OfType<E3Flex>().Any();
			if (Model.Baseplane == null || flat)
			{
				if (!flags.HasFlag(EDoFlags.Silent)) FX.Out(EOut.Warning, flat ? "The part has no bends." : "The model has no sheet to fold.");
				return EResult.Failed;
			}
			FoldTech = new FoldTech(this, fm);
			IsDirty = true;
			return EResult.OK;
		}
	}
}
