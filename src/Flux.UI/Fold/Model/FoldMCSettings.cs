namespace Flux
{
	/// <summary>The tools a panel bender is set up with (kept in its settings): the jaws, the frame and the blades by name,
	/// and the ENW tools, ZBW blades, lower supports and grippers it may use, in the order the tooling prefers them.</summary>
	public class FoldMCSettings(ISheafSite site) : Sheaf(site)
	{
		public string FUpperJaw { get => GetS(SH.FUpperJaw) ?? ""; set => Set(SH.FUpperJaw, value); }
		public string FCFrame { get => GetS(SH.FCFrame) ?? ""; set => Set(SH.FCFrame, value); }
		public string FLowerJaw { get => GetS(SH.FLowerJaw) ?? ""; set => Set(SH.FLowerJaw, value); }
		public string FUpperBlade { get => GetS(SH.FUpperBlade) ?? ""; set => Set(SH.FUpperBlade, value); }
		public string FLowerBlade { get => GetS(SH.FLowerBlade) ?? ""; set => Set(SH.FLowerBlade, value); }
		public string[] FENWTools { get => Get<string[]>(SH.FENWTools) ?? []; set => Set(SH.FENWTools, value); }
		public string[] FZBWBlades { get => Get<string[]>(SH.FZBWBlades) ?? []; set => Set(SH.FZBWBlades, value); }
		public string[] FLowerSupports { get => Get<string[]>(SH.FLowerSupports) ?? []; set => Set(SH.FLowerSupports, value); }
		public EFGripper[] FGrippers { get => Get<EFGripper[]>(SH.FGrippers) ?? [EFGripper.Standard]; set => Set(SH.FGrippers, value); }
	}
}
