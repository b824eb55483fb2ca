namespace Flux
{
	/// <summary>Where the fold programs go (part of the fold settings)</summary>
	public class FoldOutputs(Sheaf sheaf)
	{
		/// <summary>The folder the programs are written to; {0} stands for the machine id and {1} for the part name (FX.ExpandPath)</summary>
		public string FoldCodeDestination
		{
			get => sheaf.GetS(SH.FoldCodeDestination) ?? "";
			set => sheaf.Set(SH.FoldCodeDestination, value);
		}
	}
}
