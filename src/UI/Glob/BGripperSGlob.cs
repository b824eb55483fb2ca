/*
 * Edits the S multigripper's arms, storing each arm's S at index 1+n as an offset from its centre
 * n*90+45, and its T at index 5+n. Each value change is rounded, then passed through Symmetrize
 * before SetArgs; presets write indices 1..8 directly.
 */
namespace Flux;

class BGripperSGlob : BFlexiGripperGlob
{
	#region Constructor
	int mArmNo; // 0..3 = A..D
	static int mSymmetry;
	private BGripperSGlob(BCComponent comp) : base(comp) { }
	public static BGripperSGlob? Make(BFlexiGripper.Proxy proxy) => Hub.PickingForTooltip || proxy.Comp.Item is not BGripperS ? null : new BGripperSGlob(proxy.Comp);
	#endregion
	#region IGlob
	public override void GetUI(List<GElement> set)
	{
		var minS = ArmNo * 90 + 5;
		var maxS = ArmNo * 90 + 85;
		Header(EGTag.MultigripperS);
		Choices(EGTag.ArmNo, nameof(ArmNo), nameof(ArmNames), false);
		NumberPair(EGTag.SValue, nameof(SValue), minS, maxS, 5, ",", EGTag.TValue, nameof(TValue), -130, 130, 5);
		Choices(EGTag.Symmetry, nameof(Symmetry), nameof(Symmetries));
		Button(EGTag.Presets, Presets);
		Button(EGTag.Import, DoImport, 4588);
		Navigate(GNavigate.EDir.Down, EGTag.EditGripper, mComp);
	}

	#endregion
	#region Properties
	int ArmNo
	{
		get => mArmNo;
		set { mArmNo = value.Clamp(0, 3); Glob.Refresh(); }
	}
	string[] ArmNames => ["A", "B", "C", "D"];
	double SValue
	{
		// For arm C (2), a stored 10 shows as S = 235, inside the 185..265 range offered in GetUI.
		get => mComp.Args[ArmNo + 1] + (ArmNo * 90 + 45);
		set { SetArg(ArmNo + 1, value - (ArmNo * 90 + 45)); }
	}
	double TValue
	{
		get => mComp.Args[ArmNo + 5];
		set { SetArg(ArmNo + 5, value); }
	}
	private void Symmetrize(IEnumerable<double> args0)
	{
		var args = args0.ToList();
		var s = args[ArmNo + 1];
		var t = args[ArmNo + 5];
		// Symmetry 2 copies the current arm's S and T to all four arms. Symmetry 1 alternates the
		// sign, flipping first for odd arms so the edited arm keeps its value: arm B at 10 gives A
		// and C -10, and B and D 10.
		if (Symmetry == 2) for (int n = 0; n < 4; n++) { args[n + 1] = s; args[n + 5] = t; }
		if (Symmetry == 1)
		{
			if (ArmNo.IsOdd()) { s = -s; t = -t; }
			for (int n = 0; n < 4; n++) { var m = n.IsOdd() ? -1 : 1; args[n + 1] = s * m; args[n + 5] = t * m; }
		}
		SetArgs(args.ToArray());
	}
	int Symmetry { get => mSymmetry; set { mSymmetry = value; Symmetrize(mComp.Args); } }

	string[] Symmetries => 4549.XLSplit();
	#endregion
	#region Private


	private void SetArg(int n, double value)
	{
		var args0 = mComp.Args.ToArray();
		args0[n] = value.Round(5);
		Symmetrize(args0);
	}
	private void Presets()
	{
		void Set(int[] args)
		{
			var args1 = mComp.Args.ToArray();
			for (int n = 0; n < 8; n++) args1[n + 1] = args[n];
			SetArgs(args1); Glob.Refresh();
		}
		var name = UI.PickOne(EGTag.Small, EGTag.Large, EGTag.Wide, EGTag.HRow, EGTag.Separator, EGTag.Cancel);
		if (name == EGTag.Cancel) return;
		var p = BGripperS.Presets[name.ToString()];
		Set(p);
	}
	#endregion
}
