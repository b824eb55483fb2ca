namespace Flux
{
	/// <summary>Cups that would leak: switching them off, and those off a separator sheet.</summary>
	public partial class BCupGrip
	{
		/// <summary>Switches off, in the hold's cup configuration, the cups that lie off the part (they would leak)
		/// where src holds it for the bend op; no change when all cups on lie on the part</summary>
		public void TurnLeakyCupsOff(BendOp op, IGripSource src)
		{
			if (src == null || op?.Tech is not { } tech || BCellUtil.Outline(tech) is not { } outline) return;
			var config = src.GripConfig as BCupGripConfig ?? DefaultConfig;
			var leaky = GetLeakyCups(src.GripperHoldXfm, outline, BCellUtil.Holes(tech), config).ToList();
			if (leaky.Count == 0) return;
			var state = Enumerable.Range(0, Cups.Count).Select(i => i >= config.CupState.Length ? 1 : config.CupState[i]).ToArray();
			foreach (var i in leaky) state[i] = 0;
			src.GripConfig = config.WithCupState(state);
		}

		/// <summary>The cups on (in src's configuration) that lie off a separator sheet held by the gripper at the
		/// sheet's grip frame; upDown: the gripper reaches the sheet turned over (its frame flipped about X)</summary>
		public IEnumerable<int> GetLeakyCups(BSeparatorInfo info, IGripSource src, bool upDown = false)
		{
			var hold = Matrix3.To(info.GripperCS);
			if (upDown) hold = Matrix3.To(new CoordSystem(info.GripperCS.Org, info.GripperCS.VecX, -info.GripperCS.VecY));
			return GetLeakyCups(hold, info.Sheet.Sheet, [], src?.GripConfig as BCupGripConfig);
		}
	}
}
