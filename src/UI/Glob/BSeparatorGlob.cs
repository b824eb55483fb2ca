/*
 * Edits where a separator sheet is picked, dropped and gripped, as X, Y and a Z-rotation angle in
 * radians, and which sheet is used. The info is marked selected while the glob shows and unmarked
 * on detach. A slider scrubs the deposit simulation from the Stock step to the end of the Rotate3
 * step, and focusing a drop field jumps to the end of that range. Changing the sheet or the pick
 * angle clears the cell's Recogs.
 */
using System.Windows.Controls;
using static Flux.FX;
using static System.Math;

namespace Flux;

#region Glob
class BSeparatorGlob : BCellGlob
{
	private readonly BSeparatorInfo mInfo;
	public BSeparatorGlob(BSeparatorInfo.Proxy proxy) : this(proxy.Info) {}
	public BSeparatorGlob(BSeparatorInfo info) : base(info.Deposit.Cell, info)  { mInfo = info; }

	public override void GetUI(List<GElement> set)
	{
		mInfo.IsSelected = true;
		Choices(EGTag.Name, nameof(Name), nameof(Names));
		NumberPair(EGTag.PickPos, nameof(PickX), -1000, 1000, 10, ",", EGTag.PositionY, nameof(PickY), -1000, 1000, 10, 4938, 0);
		Number(EGTag.Angle, nameof(PickAngle), -2 * PI, 2 * PI, 10, 3);
		NumberPair(EGTag.DropPos, nameof(DropX), -1000, 1000, 10, ",", EGTag.PositionY2, nameof(DropY), -1000, 1000, 10, 4939, 0);
		Number(EGTag.Angle2, nameof(DropAngle), -2 * PI, 2 * PI, 10, 3);
		Choices(EGTag.SepSheetMode, nameof(Mode), nameof(Modes), row: 4946);
		NumberPair(EGTag.GripperPos, nameof(GripX), -1000, 1000, 10, ",", EGTag.PositionYZ, nameof(GripY), -1000, 1000, 1, 4429, 0);
		Number(EGTag.Angle3, nameof(GripAngle), -2 * PI, 2 * PI, 10, 3);

		var sim = mInfo.Deposit.Steps;
		var lie = sim.IndexOf(a => a.Phase == EBPhase.Stock);
		var rot = sim.IndexOf(a => a.Phase == EBPhase.Rotate3);
		// The frame value is the step index plus a fractional lie, so with Stock at 3 and Rotate3
		// at 7 the range is 3.0001..7.9999, which stays inside those steps.
		mLieRange = new DRange(lie + 0.0001, rot + 0.9999);
		Slider(EGTag.Simulate, nameof(SimLie), mLieRange.Min, mLieRange.Max);
		Button("Suction", ShowSection);
		SetSimLie(mLieRange.Min);
		Navigate(GNavigate.EDir.Up, EGTag.EditDeposit, mInfo.Deposit);
		Navigate(GNavigate.EDir.Down, EGTag.EditPallet, mInfo.Pallet);
		mTech.Frame = new (mInfo.Deposit, EBPhase.Stock, 0.0001);
	}
	protected override void OnDetach() => mInfo.IsSelected = false;
	private void ShowSection()
	{
		var src = mInfo.Deposit.GetGripSource(EBPhase.ClosedC);
		(mCell.Gripper as BCupGrip).GetLeakyCups(mInfo, src, upDown: true);
	}
	public override void OnFocused(GElement elem)
	{
		// Drop fields show the state after the rotation; other fields, except the slider itself,
		// show the start.
		if (elem.Tag is EGTag.PositionY2 or EGTag.Angle2 or EGTag.DropPos) SetSimLie(mLieRange.Max);
		else
			if (elem.Tag != EGTag.Simulate) SetSimLie(mLieRange.Min);
	}
	/// <summary>
	/// The trailing Import entry has index BSeparator.All.Count, which the Name setter treats as a
	/// request to import.
	/// </summary>
	private readonly string[] Names =
		[..BSeparator.All.Select(a => a.Name), "<" + EGTag.Import.XL() + ">"];
	#region UI
	private int Name
	{
		get => BSeparator.All.IndexOf(mInfo.Sheet);
		set
		{
			if (value >= BSeparator.All.Count)
			{
				string path;
				// Under testing the path comes from BA.TestPrePick instead of a file dialog;
				// cancelling the dialog returns without clearing Recogs.
				if (!BA.Testing)
				{
					if (!GetOpenFilename(null, FileDialog.EPath.MappingDWG, out path, null)) return;
				}
				else path = BA.TestPrePick;
				var (sep, err) = BSeparator.ImportFromDWG(path);
				if (err != null) Out(EOut.Error, err);
				else if (sep != null)
				{
					Out(EOut.Info, 4940.XL(sep.Name));
					mInfo.Sheet = sep;
					Glob.Refresh();
				}
			}
			else mInfo.Sheet = BSeparator.All[value];
			mCell.Recogs = mCell.Recogs.Clear();
		}
	}
	private readonly string[] Modes = 4945.XLSplit();
	private Point3 PickPos { get => mInfo.PickPos.Org; set => mInfo.PickPos = mInfo.PickPos.WithOrg(value); }
	private double PickX { get => PickPos.X; set => PickPos = PickPos.WithX(value); }
	private double PickY { get => PickPos.Y; set => PickPos = PickPos.WithY(value); }
	private double PickAngle
	{
		// The angle of the frame's X axis comes from Atan2, in -π..π; the setter rotates the world
		// X axis about Z, so π/2 points it along Y.
		get { var v = mInfo.PickPos.VecX; return Math.Atan2(v.Y, v.X); }
		set { mInfo.PickPos = mInfo.PickPos.WithVecX(Vector3.XAxis.Rotate(EAxis.Z, value)); mCell.Recogs = mCell.Recogs.Clear(); }
	}
	private Point3 DropPos { get => mInfo.DropPos.Org; set => mInfo.DropPos = mInfo.DropPos.WithOrg(value); }
	private double DropX { get => DropPos.X; set => DropPos = DropPos.WithX(value); }
	private double DropY { get => DropPos.Y; set => DropPos = DropPos.WithY(value); }
	private double DropAngle
	{
		get { var v = mInfo.DropPos.VecX; return Math.Atan2(v.Y, v.X); }
		set => mInfo.DropPos = mInfo.DropPos.WithVecX(Vector3.XAxis.Rotate(EAxis.Z, value));
	}
	private int Mode { get => (int)mInfo.Mode; set => mInfo.Mode = (BSeparatorInfo.EMode)value; }
	private Point3 GripPos { get => mInfo.GripperCS.Org; set => mInfo.GripperCS = mInfo.GripperCS.WithOrg(value); }
	private double GripX { get => GripPos.X; set => GripPos = GripPos.WithX(value); }
	private double GripY { get => GripPos.Y; set => GripPos = GripPos.WithY(value); }
	private double GripAngle
	{
		get { var v = mInfo.GripperCS.VecX; return Math.Atan2(v.Y, v.X); }
		set => mInfo.GripperCS = mInfo.GripperCS.WithVecX(Vector3.XAxis.Rotate(EAxis.Z, value));
	}
	/// <summary>
	/// Setting 5.25 splits into step 5 and lie 0.25, keeping the current stage.
	/// </summary>
	private double SimLie { get => mTech.Frame.Step + mTech.Frame.Lie; set {
		var step = (int)value;
		var lie = value - step;
		mTech.Frame = new ((int)mTech.Frame.Stage, step, lie);
	} }
	private void SetSimLie(double lie)
	{
		SimLie = lie;
		// The slider is refreshed explicitly because the value was set from code rather than from
		// the slider.
		Glob.DataToScreen(EGTag.Simulate);
	}
	#endregion
	#region Data
	private DRange mLieRange;
	#endregion
}
#endregion
