/*
 * Shows the editing panel for one part placed on a KB40 pallet and handles Ctrl and Shift mouse
 * picking in the view. The panel has three tabs: part position, pickup head and centering. The
 * last tab chosen is kept in a static field, so it is shared by every instance. When a part editor
 * is open, its fold tech provides the stack angle choices, and each head setting change is copied
 * to the matching stack through UpdateSimilarStack. Without an editor, the panel offers Delete
 * instead of the stack-data navigation.
 */
namespace Flux;

using static KB40Pallet.Data;
using Data = KB40Pallet.Data;
using static Flux.Glob;



[Glob(Mouse = EMouse.Over)]
class KB40PartGlob : Glob
{
	/// <summary>
	/// Static, so the tab chosen on one part opens again on the next part shown.
	/// </summary>
	static EPage mLastPage;

	readonly FoldTech mTech;
	readonly Data mData;
	readonly KB40Pallet mPallet;
	/// <summary>
	/// Counts constructions, so the message goes out only when the first instance is created.
	/// </summary>
	static int sNotified;

	public KB40PartGlob(Data data) : base(data)
	{
		mPallet = (mData = data).Pallet;
		if (sNotified++ == 0)
			FX.Out(EOut.Outline, 4296);
		// Null when no part editor is open; this decides the stack angle choices, the InvertTX1
		// rule and whether Delete or EditTBC is offered.
		mTech = PartEditor.Current?.Part.FoldTech;
		mData.Page = mLastPage;
	}
	protected override void OnAttach()
	{
		// Marks this part as the pallet's selected part while the panel is attached; OnDetach sets
		// -1.
		mPallet.SelPart = mPallet.Parts.IndexOf(mData);
		mData.Page = mLastPage;
	}
	protected override void OnDetach()
	{
		mPallet.SelPart = -1;
		// Only the part data goes back to the Part page; mLastPage keeps the chosen tab for the
		// next attach.
		mData.Page = EPage.Part;
	}
	protected override void OnObjPropChanged(object obj, EProp prop)
	{
		if (prop == EProp.GeneratorEvent)
		{
			DataToScreen(EGTag.Error);
			DataToScreen(EGTag.OutputToXML);
		}
		if (prop == EProp.Value) DataToScreen(EGTag.PositionXY, EGTag.YPosition);
	}

	public override void OnMouseOverVM(EMouse em)
	{
		if (UI.CtrlPressed)
		{
			// Ctrl picks a reference point: the mouse is moved into part coordinates by
			// subtracting Pos, then compared with the four bound corners and the nearest outline
			// vertex.
			var ptw = GLMouse.Pos2D;
			var pt = ptw.Move(-mData.Pos.X, -mData.Pos.Y);
			var nearestCorner = Point2.Nil;
			double minSqDist = double.MaxValue;
			for (int i = 0; i < 4; i++)
			{
				Point2 corner = mData.Outer.Bound.GetCorner((ECorner)i);
				double dsq = pt.DistToSq(corner);
				if (dsq < minSqDist) (nearestCorner, minSqDist) = (corner, dsq);
			}
			var nearestVertex = mData.Outer.GetNode(mData.Outer.GetClosestNode(pt));
			// The vertex wins when it coincides with the corner or is no farther from the mouse,
			// so a tie favors the vertex.
			var near = nearestVertex.EQ(nearestCorner) || nearestVertex.DistToSq(pt) <= nearestCorner.DistToSq(pt) ? nearestVertex : nearestCorner;

			// Stored unrotated by StackTheta; the RefPt property rotates it back.
			mData.RefPt = near.Rotate(-mData.StackTheta);
			Refresh();
		}
		else if (UI.ShiftPressed)
		{
			var ptw = GLMouse.Pos2D;
			// Shift picks the station corner nearest the mouse as the station reference.
			var nearestCorner = mData.Pallet.StnCorners.MinBy(a => a.DistTo(ptw));
			mData.StnRefPoint = nearestCorner;
		}
	}
	/// <summary>
	/// Writes both the part data and the shared mLastPage, then rebuilds the UI so the new tab's
	/// fields show.
	/// </summary>
	EPage Page { get => mData.Page; set { mLastPage = mData.Page = value; Refresh(); } }
	List<GChoiceItem> Pages
	{
		get
		{
			var items = new List<GChoiceItem>();
			AddChoice(EPage.Part, "P", "Part position");
			AddChoice(EPage.Head, "H", "Pickup head position");
			AddChoice(EPage.Center, "C", "Centering settings");
			return items;

			void AddChoice(EPage type, string text, string tooltip)
				=> items.Add(new GChoiceItem(type, true, tooltip) { Text = text });
		}
	}

	public override void GetUI(List<GElement> set)
	{
		Header(EGTag.KB40PartData);
		if (mTech != null)
			Choices(EGTag.StackAngle, nameof(StackAngle), nameof(StackAngles), searchable: true);
		Tabs(EGTag.Pages, nameof(Page), nameof(Pages));
		switch (Page)
		{
			case EPage.Part:
				NumberPair(EGTag.PartXY, nameof(XPos), -3000, 3000, 10, 4296, ",", EGTag.YPosition, nameof(YPos), -1500, 1500, 10, 4296);
				Number(EGTag.KB40StackQty, nameof(mData.StackQuantity), 1, 300, 1, -1, 0, false, mData);
				break;
			case EPage.Head:
				NumberPair(EGTag.HeadXY, nameof(HeadXPos), -2000, 2000, 10, 0, ",", EGTag.KB40HeadY, nameof(HeadYPos), -1000, 1000, 10);
				Choices(EGTag.KB40Cycle, nameof(Cycle), nameof(Cycles), searchable: true);
				CheckBox(EGTag.KB40Upper, nameof(Upper));
				CheckBox(EGTag.KB40Center, nameof(Central));
				CheckBox(EGTag.KB40Lower, nameof(Lower));
				// The module boxes appear only with the modular central head setting, and they are
				// disabled while Central is off.
				if (FX.Settings.Fold.KB40ModularCentralHead)
					using (new Expander(this, EGTag.KB40CentralModules, false, nameof(KB40PartGlob), 0))
					{
						CheckBox(EGTag.KB40CentralM3, nameof(CentralM3)).Disabled = !Central;
						CheckBox(EGTag.KB40CentralM2, nameof(CentralM2)).Disabled = !Central;
						CheckBox(EGTag.KB40CentralM1, nameof(CentralM1)).Disabled = !Central;
					}
				using (new Expander(this, EGTag.Advanced, false, nameof(KB40PartGlob), 0))
				{
					// Cycle 0 disables these three boxes; the Cycle setter also clears them for
					// cycle 0.
					CheckBox(EGTag.KB40Stripper, nameof(Stripper)).Disabled = Cycle == 0;
					CheckBox(EGTag.KB40AirBlow, nameof(AirBlow)).Disabled = Cycle == 0;
					CheckBox(EGTag.KB40DoubleSheet, nameof(DoubleSheet)).Disabled = Cycle == 0;
					CheckBox(EGTag.KB40RAxis, nameof(RAxis));
				}
				break;
			case EPage.Center:
				Choices(EGTag.KB40Cycle, nameof(LX1LZ2Cycle), nameof(LX1LZ2Cycles), searchable: true);
				Number(EGTag.Z3Shift, nameof(mData.YShiftForZ3), 0, mPallet.GetZ3YShiftMaxValue(mData), 10, 1, 0, false, mData);
				// InvertTX1 is enabled only for a flipped stack: from the part data when there is
				// no tech, otherwise from the selected stack angle.
				CheckBox(EGTag.InvertTX1, nameof(mData.InvertTX1), 4919, mData).Disabled = !(mTech == null ? mData.IsFlipped : StackAngle.Item3);
				CheckBox(EGTag.KB40AirBlow, nameof(mData.CenteringCupsAirBlow), 0, mData);
				CheckBox(EGTag.KB40CenteringCups, nameof(mData.CenteringCups), 0, mData);
				CheckBox(EGTag.KB40UpperCenteringCups, nameof(mData.UpperCenteringCups), 0, mData).Disabled = mData.CenteringMode == ECenterMode.Center;
				break;
		}
		set.Add(new GSeparator(EGTag.KB40State));
		set.Add(new GTextBox("", EGTag.Error, mData, nameof(mData.Error)) { ReadOnly = true, IsMarkdown = true });
		set.Add(new GCheckBox(EGTag.OutputToXML, this, nameof(OutputXML)));

		if (mTech != null)
			set.Add(new GNavigate(GNavigate.EDir.Down, EGTag.EditTBC, EditTBC));
		else set.Add(new GButton(EGTag.Delete, Delete));
	}
	void Delete()
	{
		mData.Pallet.RemovePart(mData);
		BHub.ClearSelection();
	}
	void EditTBC() => PartEditor.Current.Skin = EPartView.StackData;
	void UpdateSimilarStack()
	{
		if (mTech == null || mData.State != KB40Pallet.EState.Ready) return;
		// Runs only with a tech and a Ready part; Center mode looks up a WorkSurface stack and any
		// other mode a BottomArm stack, at the part's theta and flip, then copies the head
		// settings into it.
		var similarStack = Centering.FindStack(mData.StackTheta, mData.CenteringMode == ECenterMode.Center ? FPartCentering.ELoadMode.WorkSurface : FPartCentering.ELoadMode.BottomArm, mData.IsFlipped);
		similarStack?.CopyHeadSettingsFrom(mData);
	}
	#region Properties

	/// <summary>
	/// The shown position is Pos plus the rotated reference point minus the station reference: Pos
	/// (100, 50), rotated point (10, 0) and station (0, 0) show (110, 50), and entering X 200 sets
	/// Pos to (190, 50).
	/// </summary>
	Point2 RefPt
	{
		get
		{
			var pt = mData.RefPt.Rotate(mData.StackTheta);
			return mData.Pos + (Vector2)pt - (Vector2)mData.StnRefPoint;
		}
		set
		{
			var pt = mData.RefPt.Rotate(mData.StackTheta);
			mData.Pos = value - (Vector2)pt + (Vector2)mData.StnRefPoint;
		}
	}

	FPartCentering Centering => mTech.Centering;
	(double Theta, FPartCentering.ELoadMode LoadMode, bool Flipped) StackAngle
	{
		get => (Centering.KB40StackTheta, Centering.KB40LoadMode, Centering.KB40Flipped);
		set
		{
			// The skin goes to Part before the current stack is updated and the new angle is
			// switched, then to StackAngle, and Refresh rebuilds the choices.
			var pedit = PartEditor.Current;
			pedit.Skin = EPartView.Part;
			Centering.UpdateKB40Stack();
			Centering.SwitchToKB40StackTheta(value.Theta, value.LoadMode, value.Flipped);
			pedit.Skin = EPartView.StackAngle;
			Refresh();
		}
	}
	List<GChoiceItem> StackAngles
	{
		get
		{
			var ret = new List<GChoiceItem>();
			// Lists every flip, each 90° angle and each load mode from BottomArm to WorkSurface;
			// flipped entries are skipped unless the machine uses KB44.
			for (int flip = 0; flip <= 1; flip++)
				for (int deg = 0; deg <= 270; deg += 90)
					for (var loadType = FPartCentering.ELoadMode.BottomArm; loadType <= FPartCentering.ELoadMode.WorkSurface; loadType++)
					{
						var theta = deg.D2R();
						// The label adds the tech's rotation offset, but the stored value is the
						// normalized angle without it.
						var angle = Geo.NormalizeAngle(theta + mTech.GetRotazioneOffset());
						var text = $"{angle.R2D().ToS(0)}°";
						var section = mTech.FindSection(theta);
						if (section != null) text += $" ~ {section.Name}";
						text += $" • {XL(loadType == FPartCentering.ELoadMode.BottomArm ? 4917 : 4918)}";
						if (flip == 1)
						{
							if (!mTech.FMachine.Settings.UsingKB44) continue;
							text += $" • {XL(4916)}";
						}
						ret.Add(new GChoiceItem(text, (Geo.NormalizeAngle(theta), loadType, flip == 1)));
					}
			return ret;
		}
	}

	/// <summary>
	/// -1 means no explicit choice, and output then follows whether the part is Ready; otherwise 1
	/// is on and any other value off. Setting always stores 1 or 0.
	/// </summary>
	bool OutputXML { get => mData.OutputXML == -1 ? mData.State == KB40Pallet.EState.Ready : mData.OutputXML == 1; set => mData.OutputXML = value ? 1 : 0; }

	double HeadXPos { get => mData.HeadPos.X; set { mData.HeadPos = Geo.P2(value, HeadYPos); UpdateSimilarStack(); } }
	double HeadYPos { get => mData.HeadPos.Y; set { mData.HeadPos = Geo.P2(HeadXPos, value); UpdateSimilarStack(); } }
	/// <summary>
	/// Values are rounded to 0.1 both when shown and when stored.
	/// </summary>
	double XPos { get => RefPt.X.Round(1); set => RefPt = Geo.P2(value, RefPt.Y).Round(1); }
	double YPos { get => RefPt.Y.Round(1); set => RefPt = Geo.P2(RefPt.X, value).Round(1); }

	int Cycle
	{
		get => mData.CycleType;
		set
		{
			mData.CycleType = value;
			// Choosing any cycle other than 0 turns on DoubleSheet, Stripper and AirBlow; cycle 0
			// turns all three off.
			mData.DoubleSheet = mData.Stripper = mData.AirBlow = mData.CycleType != 0;
			Refresh();
			UpdateSimilarStack();
		}
	}
	List<GChoiceItem> Cycles
	{
		get
		{
			var currCycles = new List<GChoiceItem>();
			// Four cycles: their labels are text entries 4517 to 4520 and their tooltips 4521 to
			// 4524.
			for (int cycle = 0; cycle < 4; cycle++)
				currCycles.Add(new GChoiceItem(XL(4517 + cycle), cycle, Tooltip: XL(4521 + cycle)));
			return currCycles;
		}
	}

	int LX1LZ2Cycle { get => mData.LX1LZ2CycleType; set => mData.LX1LZ2CycleType = value; }
	List<GChoiceItem> LX1LZ2Cycles
	{
		get
		{
			var cycles = new List<GChoiceItem>();
			// Three centering cycles: labels 13000 to 13002 and tooltips 13003 to 13005.
			for (int i = 0; i < 3; i++)
				cycles.Add(new GChoiceItem(XL(13000 + i), i, Tooltip: XL(13003 + i)));
			return cycles;
		}
	}

	bool Upper { get => mData.UpperVacuum; set { mData.UpperVacuum = value; UpdateSimilarStack(); } }


	bool Central
	{
		get => mData.CentralVacuum;
		set
		{
			mData.CentralVacuum = value;
			// Turning Central off also clears the three modules, and Refresh updates their
			// disabled state.
			if (!value) mData.CentralVacuumM1 = mData.CentralVacuumM2 = mData.CentralVacuumM3 = false;
			Refresh();
			UpdateSimilarStack();
		}
	}

	/// <summary>
	/// Each head setting setter copies the change to the matching stack through UpdateSimilarStack.
	/// </summary>
	bool CentralM1 { get => mData.CentralVacuumM1; set { mData.CentralVacuumM1 = value; UpdateSimilarStack(); } }
	bool CentralM2 { get => mData.CentralVacuumM2; set { mData.CentralVacuumM2 = value; UpdateSimilarStack(); } }
	bool CentralM3 { get => mData.CentralVacuumM3; set { mData.CentralVacuumM3 = value; UpdateSimilarStack(); } }

	bool Lower { get => mData.LowerVacuum; set { mData.LowerVacuum = value; UpdateSimilarStack(); } }

	bool Stripper { get => mData.Stripper; set { mData.Stripper = value; UpdateSimilarStack(); } }
	bool AirBlow { get => mData.AirBlow; set { mData.AirBlow = value; UpdateSimilarStack(); } }
	bool DoubleSheet { get => mData.DoubleSheet; set { mData.DoubleSheet = value; UpdateSimilarStack(); } }
	bool RAxis { get => mData.RAxis; set { mData.RAxis = value; UpdateSimilarStack(); } }

	#endregion
}
