namespace Flux
{
	/// <summary>A status cell of a fold stage in the Navigator: one row (tools, overtravel, collision, force, gripper)
	/// with the worst of the stage's findings in that row.</summary>
	public class FSimCell : ISimCell
	{
		FSimCell(FSimStage stage, ESRow row, EFStatus found)
		{
			mStage = stage;
			Name = row;
			mFound = found;
		}

		/// <summary>Text ids of the findings that have a text of their own (the others show their name)</summary>
		public static readonly Dictionary<EFStatus, int> ErrId = [];

		/// <summary>The findings each row shows</summary>
		static readonly (ESRow Row, EFStatus Flags)[] sRows =
		[
			(ESRow.Tools, EFStatus.NoTool),
			(ESRow.Overtravel, EFStatus.OvertravelX | EFStatus.OvertravelY | EFStatus.OvertravelZ | EFStatus.TooLong),
			(ESRow.Collision, EFStatus.Collision | EFStatus.Explode),
			(ESRow.Force, EFStatus.Force),
			(ESRow.Gripper, EFStatus.GripperOvertravel | EFStatus.GripDirty | EFStatus.Recenter),
		];

		/// <summary>The cells of a stage: one per row where the stage has findings</summary>
		public static IEnumerable<ISimCell> Make(FSimStage stage)
		{
			var s = stage.State;
			foreach (var (row, flags) in sRows)
				if ((s & flags) != 0)
					yield return new FSimCell(stage, row, s & flags);
		}

		public ESRow Name { get; }
		public int Severity => mFound.E() != 0 ? 2 : mFound != 0 ? 1 : 0;
		public string Icon => Severity == 2 ? "err" : Severity == 1 ? "warn" : null;
		public object Tooltip => string.Join("\n", Enum.GetValues<EFStatus>().Where(a => a != 0 && (mFound & a) == a).Select(a => a.ToString()));
		public void OnClick() => BHub.Selection = mStage;

		readonly FSimStage mStage;
		readonly EFStatus mFound;
	}
}
