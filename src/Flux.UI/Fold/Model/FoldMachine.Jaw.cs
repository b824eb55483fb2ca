namespace Flux
{
	public partial class FoldMachine
	{
		/// <summary>The upper jaw the machine is set up with</summary>
		public UpperJawTool UpperJaw => UpperJawTool.Get(MCConfig.FUpperJaw);

		/// <summary>The jaw's core is centred on the table and may be shifted (FZ23)</summary>
		public bool CenteredJaw => UpperJaw.Centered;

		/// <summary>The ENW tool may be placed anywhere along the table (not pinned at its middle)</summary>
		public bool ENWUnpinned => UpperJaw.ENWUnpinned;

		/// <summary>The jaw composition for about len mm (no longer than the jaw set makes up), with the horns asked</summary>
		public IEnumerable<int> GetJawComposition(double len, bool leftHorn, bool rightHorn)
			=> JawMinder.Compose(Math.Min(len, UpperJaw.MaxLength), leftHorn, rightHorn);
	}
}
