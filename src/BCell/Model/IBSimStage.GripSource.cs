namespace Flux
{
	/// <summary>Which hold the gripper has at a phase of a stage.</summary>
	public partial interface IBSimStage
	{
		/// <summary>What the gripper holds the part by at a phase of the stage: a pickup's or regrip's own hold once
		/// it has closed on the part (from ClosedC on; None asks for the stage's own hold), else the hold of the last
		/// pickup or regrip before the stage (for a deposit, not a regrip that another deposit has chosen)</summary>
		IGripSource GetGripSource(EBPhase phase) => GripSourceAt(this, phase);

		/// <summary>What the gripper holds the part by at a phase of a stage (see GetGripSource)</summary>
		static IGripSource GripSourceAt(IBSimStage stage, EBPhase phase)
		{
			if (stage is IGripSource own && (phase == EBPhase.None || phase >= EBPhase.ClosedC)) return own;
			if ((stage.Root as BendTech)?.Cell is not { } cell) return null;
			double at = GripOrder(stage);
			bool OtherDeposits(BCRegrip a) => stage is BCDeposit d && a.PreDeposit && a.UID != d.RegripId && cell.Deposits.Any(o => o.RegripId == a.UID);
			return cell.Regrips.Where(a => GripOrder(a) < at && !OtherDeposits(a)).OrderBy(GripOrder).LastOrDefault() as IGripSource ?? cell.Pickup;
		}

		/// <summary>The stage's step playing the phase (null if it plays none)</summary>
		IBSimStep this[EBPhase phase] => Steps.FirstOrDefault(a => a.Phase == phase);

		/// <summary>Order of the stages in the cell's run: the pickup, then for each bend k its regrip before (2k),
		/// the bend (2k + 0.5) and its regrip after (2k + 1), the deposits last</summary>
		static double GripOrder(IBSimStage stage)
		{
			int Index(BendOp op) => op?.Tech.Ops.IndexOf(op) ?? -1;
			return stage switch
			{
				BCPickup => double.MinValue,
				BCRegrip r => r.Op == null ? -1 : 2 * Index(r.Op) + (r.AtPostBend ? 1 : 0),
				BendOp op => 2 * Index(op) + 0.5,
				_ => double.MaxValue,
			};
		}
	}
}
