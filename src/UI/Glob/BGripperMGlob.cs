/*
 * Edits the M multigripper's argument array: indices 0..3 are the slide positions of arms A..D,
 * and 4+2n and 5+2n are the stretch pair of arm n, with the second stretch shown negated. Every
 * edit goes through SetArg or Symmetrize into the overridden SetArgs, which clamps slides to the
 * joint limits and keeps arms B and C apart before storing. Bit 1 of Symmetry mirrors arms A/D and
 * B/C, and bit 2 mirrors each arm's stretch pair.
 */
namespace Flux;

class BGripperMGlob : BFlexiGripperGlob
{
	#region Constructor
	/// <summary>
	/// Static, so the chosen symmetry is shared by every instance and kept when another gripper is
	/// edited.
	/// </summary>
	static int mSymmetry;
	int mArmNo; // 0..3 = A..D

	private BGripperMGlob(BCComponent comp) : base(comp) {}
	public static BGripperMGlob? Make(BFlexiGripper.Proxy proxy) => Hub.PickingForTooltip || proxy.Comp.Item is not BGripperM ? null : new BGripperMGlob(proxy.Comp);
	#endregion
	#region IGlob
	public override void GetUI(List<GElement> set)
	{
		var arm = mGrip.ProtoMech.FindChild(ArmNames[ArmNo]);
		var stretch = mGrip.ProtoMech.FindChild("A1");
		Header(EGTag.MultigripperM);
		Choices(EGTag.ArmNo, nameof(ArmNo), nameof(ArmNames), false);
		Number(EGTag.Slide, nameof(Slide), arm.JMin, arm.JMax, 5);
		NumberPair(EGTag.Stretch, nameof(Stretch1), stretch.JMin, stretch.JMax, 5, ",", EGTag.Stretch2, nameof(Stretch2), stretch.JMin, stretch.JMax, 5);
		Choices(EGTag.Symmetry, nameof(Symmetry), nameof(Symmetries));
		Button(EGTag.Presets, Presets);
		Button(EGTag.Import, DoImport);
		Navigate(GNavigate.EDir.Down, EGTag.EditGripper, mComp);
	}
	#endregion
	#region Properties
	int Symmetry { get => mSymmetry; set { mSymmetry = value; Symmetrize(); Glob.Refresh(); } }
	bool HSymmetry => (Symmetry&1) != 0;
	bool VSymmetry => (Symmetry&2) != 0;
	string[] Symmetries => 4548.XLSplit();
	#endregion
	#region Operations
	private void Symmetrize()
	{
		var args = mComp.Args.ToList();
		if (HSymmetry)
		{
			// Horizontal mirroring: C and D take the negated slides of B and A and copy their
			// stretch pairs, so args[1]=30 gives args[2]=-30.
			args[2] = -args[1]; args[3] = -args[0];
			args[8] = args[6]; args[9] = args[7]; args[10] = args[4]; args[11] = args[5];
		}
		if (VSymmetry)
		{
			args[5] = -args[4]; args[7] = -args[6]; args[9] = -args[8]; args[11] = -args[10];
		}
		SetArgs(args.ToArray());
	}
	int ArmNo
	{
		get => mArmNo;
		set { mArmNo = value.Clamp(0, 3); Glob.Refresh(); }
	}
	string[] ArmNames => ["A", "B", "C", "D"];
	double Slide
	{
		get => mComp.Args[ArmNo];
		set
		{
			SetArg(ArmNo, value);
			if ((Symmetry & 1) != 0) SetArg(3 - ArmNo, -value);
			Glob.DataToScreen(EGTag.Slide);
		}
	}
	double Stretch1
	{
		get => mComp.Args[ArmNo * 2 + 4];
		set
		{
			SetArg(ArmNo * 2 + 4, value);
			// The mirrored arm is 3-ArmNo, so for arm A (index 4) the copy goes to D at index 10,
			// and with vertical symmetry the negated value goes to 5 and 11.
			if (HSymmetry) SetArg((3 - ArmNo) * 2 + 4, value);
			if (VSymmetry) { SetArg(ArmNo * 2 + 5, -value); Glob.DataToScreen(EGTag.Stretch2); }
			if (HSymmetry && VSymmetry) SetArg((3 - ArmNo) * 2 + 5, -value);
		}
	}
	double Stretch2
	{
		get => -mComp.Args[ArmNo * 2 + 5];
		set
		{
			SetArg(ArmNo * 2 + 5, -value);
			if (HSymmetry) SetArg((3 - ArmNo) * 2 + 5, -value);
			if (VSymmetry) { SetArg(ArmNo * 2 + 4, value); Glob.DataToScreen(EGTag.Stretch); }
			if (HSymmetry && VSymmetry) SetArg((3 - ArmNo) * 2 + 4, value);
		}
	}
	private void Presets()
	{
		var pm = mGrip.ProtoMech;
		var A = pm.FindChild("A");
		var B = pm.FindChild("B");
		var C = pm.FindChild("C");
		var D = pm.FindChild("D");
		var A1 = pm.FindChild("A1");
		var A2 = pm.FindChild("A2");
		var name = UI.PickOne(EGTag.Small, EGTag.Large, EGTag.Wide, EGTag.Tall, EGTag.Separator, EGTag.Cancel);
		if (name == EGTag.Cancel) return;
		var args1 = mComp.Item.DefaultArgs.ToArray();
		if (name is EGTag.Small or EGTag.Separator) { args1[0] = A.JMin; args1[1] = B.JMin; args1[2] = C.JMax; args1[3] = D.JMax; }
		// Large and Tall set every arm's stretch pair to the A1 maximum and A2 minimum; Wide keeps
		// the defaults.
		if (name is EGTag.Large or EGTag.Tall) for (int n = 0; n < 8; n += 2) { args1[n+4] = A1.JMax; args1[n+5] = A2.JMin; }
		SetArgs(args1);
		(mGrip as BCupGrip).TurnLeakyCupsOff(mComp.Owner.Tech.Ops[0], GripSrc);
		Glob.Refresh();
	}
	#endregion
	#region Private
	private void SetArg(int n, double value)
	{
		var args0 = mComp.Args.ToList();
		args0[n] = value.Round(5);
		SetArgs(args0.ToArray());
		(mGrip as BCupGrip).TurnLeakyCupsOff(mComp.Owner.Tech.Ops[0], GripSrc);
	}
	protected override void SetArgs(double[] args)
	{
		var mech = "ABCD".Select(a => mGrip.ProtoMech.FindChild(a.ToString())).ToArray();
		for (int n = 0; n < 4; n++) args[n] = args[n].Clamp(mech[n].JMin, mech[n].JMax);
		// B and C stay at least 80 apart: if B is unchanged, C is pushed up, otherwise B is pulled
		// down, so B=100 with C set to 150 gives C=180.
		if (mComp.Args[1].EQ(args[1])) args[2] = Math.Max(args[2], args[1] + 80); else args[1] = Math.Min(args[1], args[2] - 80);
		mComp.Args = args;
	}
	#endregion
}
