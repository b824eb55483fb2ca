/*
 * Property panel for a transfer cell, created only while the cell is being edited. Floor, track
 * span and robot choices are bound through wrapper properties. Each wrapper rebuilds the whole
 * Bound2, DRange or robot from one edited value and writes it back to the cell. Fields for the
 * second robot appear only when the cell has two robots.
 */
using System.Collections.Generic;
namespace Flux;

class TransferCellGlob : Glob {
	TransferTech mTech;
	TransferCell mCell;

	/// <summary>
	/// Choice indexes map into these arrays; index 0 of the second list means no second robot.
	/// </summary>
	private string[] Robot1Names = new string[] { "BM150", "AB07-L", "AB07-R" };
	private string[] Robot2Names = new string[] { "<None>", "AB07-L", "AB07-R" };

	private TransferCellGlob(TransferFloorProxy proxy) : base(proxy.Tech) {
		mCell = (mTech = proxy.Tech).Cell;
	}

	public static TransferCellGlob Make(TransferFloorProxy proxy) {
		if (!proxy.Tech.Cell.Editing) {
			return null;
		}
		return new TransferCellGlob(proxy);
	}

	public override void GetUI(List<GElement> set) {
		set.Add(new GHeader(EGTag.TransferCell));
		set.Add(new GTextBox(EGTag.Name, this, nameof(CellName)));
		// Floor origin spans -20000..0 and floor size 1000..40000, both in steps of 100.
		GTextBox.MakePair(set, this, EGTag.FloorXY, nameof(FloorX), -20000, 0, 100, 4443, ",", EGTag.FloorY, nameof(FloorY), -20000, 0, 100, 4443);
		GTextBox.MakePair(set, this, EGTag.FloorDXDY, nameof(FloorDX), 1000, 40000, 100, 4444, "x", EGTag.FloorDY, nameof(FloorDY), 1000, 40000, 100, 4444);
		GTextBox.MakePair(set, this, EGTag.TrackSpan, nameof(TrackMin), -20000, 0, 1000, 4445, "..", EGTag.TrackMax, nameof(TrackMax), 0, 20000, 1000, 4445);

		set.Add(new GExpander(EGTag.LeftRobot) { IsExpanded = true });
		set.Add(new GChoices(EGTag.Robot1Type, this, nameof(RobotIdx1), nameof(Robot1Names)));
		set.Add(new GTextBox(EGTag.Robot1Name, mCell, nameof(TransferCell.Robot1Name)) { NarrowEdit = true });
		if (mCell.TwoRobots) {
			set.Add(new GTextBox(EGTag.SpanMax, mCell, nameof(TransferCell.Robot1Max), -20000, 20000, 100));
		}
		set.Add(new GEndExpander(EGTag.LeftRobot));
		set.Add(new GExpander(EGTag.RightRobot) { IsExpanded = true });
		set.Add(new GChoices(EGTag.Robot2Type, this, nameof(RobotIdx2), nameof(Robot2Names)));
		if (mCell.TwoRobots) {
			set.Add(new GTextBox(EGTag.Robot2Name, mCell, nameof(TransferCell.Robot2Name)) { NarrowEdit = true });
			set.Add(new GTextBox(EGTag.SpanMin, mCell, nameof(TransferCell.Robot2Min), -20000, 20000, 100));
		}
		set.Add(new GEndExpander(EGTag.RightRobot));
		set.Add(new GButton(EGTag.AddComponent, AddComponent));
		set.Add(new GButton(EGTag.SaveCell, SaveConfig));
	}

	string CellName {
		get => mCell.Name;
		set => mCell.Name = value;
	}

	Bound2 Floor {
		get => mCell.Floor;
		set => mCell.Floor = value;
	}

	double FloorX {
		get => Floor.XMin;
		// Moving the origin keeps the width, e.g. a floor at 0..5000 set to X = -2000 becomes
		// -2000..3000.
		set => Floor = new Bound2(value, Floor.YMin, value + FloorDX, Floor.YMax);
	}

	double FloorY {
		get => Floor.YMin;
		set => Floor = new Bound2(Floor.XMin, value, Floor.XMax, value + FloorDY);
	}

	double FloorDX {
		get => Floor.Width;
		// The size setters keep the minimum corner fixed.
		set => Floor = new Bound2(Floor.XMin, Floor.YMin, Floor.XMin + value, Floor.YMax);
	}

	double FloorDY {
		get => Floor.Height;
		set => Floor = new Bound2(Floor.XMin, Floor.YMin, Floor.XMax, Floor.YMin + value);
	}

	int RobotIdx1 {
		get => Robot1Names.IndexOf(mCell.Robot1.Name);
		set => mCell.Robot1 = Robot.Load(Robot1Names[value]);
	}

	int RobotIdx2 {
		// No second robot maps to index 0.
		get => mCell.Robot2 == null ? 0 : Robot2Names.IndexOf(mCell.Robot2.Name);
		set {
			if (value == 0) {
				mCell.Robot2 = null;
			} else {
				mCell.Robot2 = Robot.Load(Robot2Names[value]);
			}
			// Only the second robot's setter calls Glob.Refresh; some fields depend on TwoRobots.
			Glob.Refresh();
		}
	}

	DRange TrackSpan {
		get => mCell.TrackSpan;
		set=> mCell.TrackSpan = value;
	}

	double TrackMin {
		get => TrackSpan.Min;
		// Each end setter keeps the other end of the span.
		set => TrackSpan = new DRange(value, TrackMax);
	}

	double TrackMax {
		get => TrackSpan.Max;
		set => TrackSpan = new DRange(TrackMin, value);
	}

	void AddComponent() {
		// The new component starts at the world origin; it is added, Components is fired and the
		// component is selected.
		TTComponent comp = new TTComponent(mCell, BCellItem.GetImp(2009), CoordSystem.World);
		mCell.Components.Add(comp);
		mCell.PFire(EProp.Components);
		BHub.Selection = comp;
	}

	void SaveConfig() {
		// The cell is saved, then a message with its name is printed.
		mCell.Save();
		FX.Out(EOut.Normal, 4446.XL(mCell.Name));
	}
}
