/*
 * Builds the upper-jaw editing panel for the current fold stage and maps its controls onto the
 * fold operation, its section and the shared technology data. Make creates a panel only when the
 * simulated stage is a non-skipped FoldOp. GetUI then chooses between two control sets by jaw
 * kind: fixed ENW tooling with one or two spans, or a core jaw with length, horns, offset and gap.
 * The private properties below hold the values behind those controls and carry the name strings
 * passed to Choices, Number and CheckBox. Their setters write to mOp, mSection or mTech, then
 * redraw or refresh. mJawKind is cached and set back to Unknown on a stage change, so the next
 * GetUI recomputes it.
 */
using Flux.Internal;
using
	static System.Math;
namespace Flux;

[Glob(Draw = true)]
class UpperJawGlob : FoldGlob
{
	/// <summary>
	/// Length last asked for as the single ENW span. ENWOffset's setter reapplies this value
	/// instead of the length mTech reports now.
	/// </summary>
	double mDesiredENWLength;
	double mJawLength;
	EJawKind mJawKind;
	/// <summary>
	/// Whether the current core composition has a left or right horn piece. Horn packs these as
	/// bits 1 and 2.
	/// </summary>
	bool mLeftHorn, mRightHorn;
	/// <summary>
	/// 0 means one ENW span and 1 means separate left and right spans. It stays -1 until AddForENW
	/// or the SpanType setter assigns it.
	/// </summary>
	int mSpanType = -1;

	UpperJawGlob(UpperJawSelectProxy proxy) : base(proxy, proxy.Tech, proxy.SimFrame)
	{
		mDesiredENWLength = mTech.ENWLength;
		ComputeJawKind();
	}
	public static UpperJawGlob Make(UpperJawSelectProxy proxy)
	{
		// Returns null when the simulated stage is not a fold or is skipped, so callers must
		// handle a missing panel.
		if (proxy.Tech.SimStage is not FoldOp op || op.IsSkipped)
			return null;
		return new(proxy);
	}
	public override void GetUI(List<GElement> set)
	{
		if (mOp.IsSkipped)
			return;

		if (mJawKind == EJawKind.Unknown)
			ComputeJawKind();
		Header(MiscExtensions.XL(300, mOp.SeqNo + 1));
		// A frame queued in mTargetFrame (see UseENWPrebend) is shown once. Otherwise the view
		// goes to the ramp step, else the open-bend step, else the first step. Clearing it
		// afterwards stops the queued frame from being reapplied.
		mTech.SimFrame = mTargetFrame.Stage != null ? mTargetFrame :
			new(mOp[EFPhase.Ramp] ?? mOp[EFPhase.OpenBend] ?? mOp.Steps.FirstOrDefault(), 1);
		mTargetFrame = new();
		var kind = UJawKind;
		// These strings match the UJawKind and UJawKinds properties declared below.
		Choices(EGTag.UJawKind, "UJawKind", "UJawKinds");
		Number(EGTag.PartXShift, "CenterX", -1500, +1500, 1, 0, 307, false, mOp.Section);
		if (kind == EJawKind.FixedENW) AddForENW();
		if (kind != EJawKind.FixedENW) AddForCore();
		// Advanced horn and hem options appear only for core jaws on folds that are not
		// post-bends.
		if (kind != EJawKind.FixedENW && !mOp.IsPostBend) AddAdvanced(set);
		AddSetupUI();
		if (UJawKind != EJawKind.FixedENW)
			Navigate(GNavigate.EDir.Down, EGTag.PackSplit, new FoldJawSplitProxy(mOp, Obj), 3054);
		Navigate(GNavigate.EDir.Prev, EGTag.PrevFold, () => GotoStage(-1));
		Navigate(GNavigate.EDir.Next, EGTag.NextFold, () => GotoStage(+1));
	}

	public override void GetTips(List<GElement> set)
	{
		bool fenw = UJawKind == EJawKind.FixedENW;
		List<int> comp = (fenw ? mTech.ENWComposition : mOp.JawComposition).Select(Abs).ToList();
		Header(fenw ? 877 : 206);
		string len = comp.Sum().ToString();
		// The note is added only when this fold needs a split jaw and some other fold does not.
		if (mOp.NeedsSplitJaw)
			if (mTech.Ops.Any(a => !a.NeedsSplitJaw))
				len += " " + MiscExtensions.XL(207);
		Info(EGTag.Length, len);
		string cpt = "";
		// Each group is written with its first value, prefixed with its count when longer than
		// one. For example, groups [100,100,100] and [50] become "3x100+50" once the trailing plus
		// is trimmed.
		foreach (var pl in comp.Split((a, b) => a == b))
			cpt += pl.Count == 1 ? $"{pl[0]}+": $"{pl.Count}x{pl[0]}+";
		Info(MiscExtensions.XL(208), cpt.TrimEnd('+'));
		if (fenw)
			Info(EGTag.ENWToolName, mTech.ENWToolName);
	}
	protected override void OnStageChanged()
	{
		// Makes the next GetUI recompute the kind from the new stage's op.
		mJawKind = EJawKind.Unknown;
		base.OnStageChanged();
	}

	public override void OnDraw()
	{
		Lux.Color = Color32.Blue;
		Lux.Linetype = ELType.Dashed;
		// The line sits at x 0 on a machine with an unpinned ENW; otherwise it sits at -82.5 plus
		// the table shift.
		double x = mTech.FMachine.ENWUnpinned ? 0 : -82.5 + mTech.TableShift;
		Lux.Draw(EDraw.Line, Geo.P3(x, 0,-200, x, 0, 600));
	}

	void AddForCore()
	{
		int[] comp = mOp.CoreComposition;
		mJawLength = comp.Sum(Abs);
		// A first piece of -199 or a last piece of 199 is read as a fitted horn.
		mLeftHorn = comp[0] == -199;
		mRightHorn = comp.Final() == 199;
		Number(EGTag.Length, "JawLength", 10, mTech.FMachine.TableLength, 5, -1,
			0, false, null);
		Choices(EGTag.Horns, "Horn", "Horns");
		if (UJawKind == EJawKind.NewCore)
		{
			// The offset range 0..MaxJawOffset corresponds, through the JawGap formula, to the gap
			// range MinJawGap..MaxJawGap.
			Number(EGTag.JawOffset, "JawOffset", 0, MaxJawOffset, 5, 0, 993, false, null).UpdateOnType = true;
			Number(EGTag.JawGap, "JawGap", MinJawGap, MaxJawGap, 5, 0, 999, false, null).UpdateOnType = true;
		}
		else
		{
			int extraGap = mTech.HasExtraBHGap ? 160 : 0;
			Number(EGTag.JawGap, "JawGap", 0, 210 + extraGap, 5, 0, 999, false, null);
		}
	}

	void AddAdvanced(List<GElement> set)
	{
		// The expander lives until the method returns, so every control added below is created
		// while it is open.
		using var __ = new Expander(this, EGTag.Advanced, false, "UpperJaw");
		Choices(EGTag.RetractHorns, "HornRetract", "HornRetracts");
		if (mOp.IsHeelHem && !mOp.HemWithENW300)
			set.Add(new GCheckBox(EGTag.HemWithWiderJaw, mOp, nameof(mOp.HemWithWiderJaw), Refresh) { ToolTip = MiscExtensions.XL(921) });
		if (mOp.CanHemWithENW300)
		{
			var hemcb = new GCheckBox(EGTag.HemWithENW300, mOp, nameof(mOp.HemWithENW300),
				Refresh) { ToolTip = MiscExtensions.XL(954) };
			// Hemming with ENW300 is offered but disabled while a different ENW tool is selected.
			if (mTech.ENWTool != null && mTech.ENWToolName != "ENW300")
				hemcb.Disable(1187);
			set.Add(hemcb);
		}
	}

	void AddForENW()
	{
		double tabLength = mTech.FMachine.TableLength;
		mSpanType = !mTech.ENWSingleSpan ? 1 : 0;
		Choices(EGTag.ENWToolName, "ENWTool", "ENWTools").NoLabel = true;
		if (mOp.IsDownFold && !mOp.IsRadiusBend)
		{
			var cb = CheckBox(EGTag.UseENWPrebend, "UseENWPrebend");
			// Prebend can be enabled only when the selected ENW tool supports negative bends.
			cb.Disabled = !mTech.ENWTool.ForNegativeBend;
			cb.ToolTip = cb.Disabled ? 316 : 317;
		}
		Choices(EGTag.SpanType, "SpanType", "SpanTypes").NoLabel = true;
		if (SpanType == 0)
		{
			Number(EGTag.Length, "ENWLength", 10, tabLength, 5, -1, 0, false, null);
			Number(EGTag.ENWOffset, "ENWOffset", -tabLength / 2, tabLength / 2, 5, -1, 0, false, null);
		}
		else
		{
			Separator(EGTag.Left);
			// On an unpinned machine a side gap may go negative, down to minus half the table.
			double gapMin = mTech.FMachine.ENWUnpinned ? -tabLength / 2 : 0;
			Number(EGTag.LeftLength, "ENWLengthL", 10, tabLength, 5, -1, 0, false, null);
			Number(EGTag.LeftGap, "ENWGapL", gapMin, tabLength / 2, 5, -1, 0, false, null);
			Separator(EGTag.Right);
			Number(EGTag.RightLength, "ENWLengthR", 10, tabLength, 5, -1, 0, false, null);
			Number(EGTag.RightGap, "ENWGapR", gapMin, tabLength / 2, 5, -1, 0, false, null);
		}
		// Offered only when some fold in the section without ENW tooling reports a jaw crash or a
		// span that is too short.
		if (mOp.Section.Ops.Any(a => !a.UsesENWTool && (a.ErrJawCrash || a.ErrSpanTooShort)))
			Button(EGTag.UseForAll, ENWForAll, 910, false);
	}

	//** 'Auto' at this stage only affects the computations in this module, which is all about 'ForCore'.
	void ComputeJawKind()
	{
		mSpanType = -1;
		// Priority is ENW tool, then new core, else Auto. FixedCore is never produced here.
		mJawKind = mOp.UsesENWTool ? EJawKind.FixedENW : mOp.NewCore ? EJawKind.NewCore : EJawKind.Auto;
	}

	double ENWGapL
	{
		get => mTech.ENWLeftGap;
		set
		{
			// Each side setter resends all four sizes and replaces only its own, so the other
			// values are passed through unchanged.
			mTech.SetENWSizes(ENWLengthL, ENWLengthR, value, ENWGapR);
			Glob.DataToScreen(EGTag.LeftLength, EGTag.RightLength);
		}
	}

	double ENWGapR
	{
		get => mTech.ENWRightGap;
		set
		{
			mTech.SetENWSizes(ENWLengthL, ENWLengthR, ENWGapL, value);
			Glob.DataToScreen(EGTag.LeftLength, EGTag.RightLength);
		}
	}

	double ENWLength
	{
		get => mTech.ENWLength;
		set
		{
			// The requested length is stored before the call. The offset field is then refreshed
			// from the new sizes.
			mTech.SetENWSize(mDesiredENWLength = value, ENWOffset);
			Glob.DataToScreen(EGTag.ENWOffset);
		}
	}

	double ENWLengthL
	{
		// Composition signs mark the side. For example, [-500,-300,400] gives a left length of 800
		// and a right length of 400.
		get => mTech.ENWComposition.Where(a => a < 0).Sum(Abs);
		set => mTech.SetENWSizes(value, ENWLengthR, ENWGapL, ENWGapR);
	}

	double ENWLengthR
	{
		get => mTech.ENWComposition.Where(a => a > 0).Sum();
		set => mTech.SetENWSizes(ENWLengthL, value, ENWGapL, ENWGapR);
	}

	double ENWOffset
	{
		get => mTech.ENWOffset;
		set
		{
			mTech.SetENWSize(mDesiredENWLength, value);
			Glob.DataToScreen(EGTag.Length);
		}
	}

	int ENWTool
	{
		get => ENWTools.IndexOf(mTech.ENWToolName);
		set
		{
			mTech.ENWToolName = ENWTools[value];
			Glob.Refresh();
		}
	}
	string[] ENWTools
	{
		get
		{
			// If any fold uses ENW for prebend, only tools that support negative bends are listed.
			// Tools with enough tonnage for this fold's linear force come first, so index 0 is the
			// preferred default.
			bool noPrebend = mTech.Ops.All(a => !a.UsesENWForPreBend);
			return mTech.FMachine.ENWTools
				.Where(a => a.ForNegativeBend | noPrebend)
				.OrderBy(a => a.Tonnage < mOp.LinearForce
				?	1 : 0).Select(a => a.Name).ToArray();
		}
	}

	int Horn
	{
		get => (mLeftHorn ? 1 : 0) + (mRightHorn ? 2 : 0);
		set
		{
			mLeftHorn = (value & 1) != 0; mRightHorn = (value & 2) != 0;
			// Assigning JawLength to itself rebuilds the composition with the new horn flags.
			JawLength = JawLength; Refresh();
		}
	}
	/// <summary>
	/// The indices match Horn's bitmask: 0 none, 1 left, 2 right, 3 both.
	/// </summary>
	string[] Horns => [MiscExtensions.XL(452), MiscExtensions.XL(292), MiscExtensions.XL(293), MiscExtensions.XL(294)];

	int HornRetract
	{
		get => (RetractLeftHorn ? 1 : 0) + (RetractRightHorn ? 2 : 0);
		set
		{
			RetractLeftHorn = (value & 1) != 0; RetractRightHorn = (value & 2) != 0;
		}
	}
	/// <summary>
	/// Each retract option is enabled only when the matching horns are fitted.
	/// </summary>
	List<GChoiceItem> HornRetracts => new()
	{
		new(MiscExtensions.XL(452), 0, true),
		new(MiscExtensions.XL(292), 1, mLeftHorn), new(MiscExtensions.XL(293), 2, mRightHorn),
		new(MiscExtensions.XL(294), 3, mLeftHorn && mRightHorn)
	};

	double MaxJawOffset
	{
		get
		{
			JawMinder.GetJawLandRSizes(mOp.CoreComposition, out var jl, out var jr);
			// For example, left 1000 and right 800 give 182.5. Left 600 and right 800 give -17.5,
			// which is clamped to 0.
			return Max(0, 82.5 + (jl - jr) / 2.0);
		}
	}

	double JawOffset
	{
		get => mOp.FZ23Offset;
		set
		{
			mOp.FZ23Offset = (float)value;
			// The offset is copied forward to later folds until the next one that starts a new
			// core.
			mTech.Ops.After(mOp).TakeWhile(a => !a.NewCore)
				.ForEach(op => op.FZ23Offset = mOp.FZ23Offset);
			if (!mOp.NewCore)
			{
				// If this fold continues an earlier core, the offset is also copied backward. The
				// loop stops after writing the fold that started that core.
				for (int ii = mOp.SeqNo - 1; ii >= 0; --ii)
				{
					mTech.Ops[ii].FZ23Offset = mOp.FZ23Offset;
					if (mTech.Ops[ii].NewCore) break;
				}
			}
			mTech.Sections.ForEach(a => a.TryAdjustCenterX(false));
			Glob.DataToScreen(EGTag.JawGap);
			mTech.Redraw(false);
			Glob.Refresh();
		}
	}

	double JawGap
	{
		// On a centered jaw the gap is derived from the offset. With MaxJawOffset 182.5 and offset
		// 72.5, the gap is 210 - 182.5 + 72.5 = 100.
		get => mTech.FMachine.CenteredJaw ?210 - MaxJawOffset + JawOffset
			+ (mTech.HasExtraBHGap ? 160 : 0) : mOp.UpperBHSplit;
		set
		{
			if (mTech.FMachine.CenteredJaw)
			{
				double extraGap = mTech.HasExtraBHGap ? 160 : 0;
				// Inverts the getter formula. A gap of 100 with MaxJawOffset 182.5 gives an offset
				// of 72.5.
				double os = value - 210 + MaxJawOffset - extraGap;
				JawOffset = (float)os;
			}
			else
			{
				mTech.UpperJawSplit = (float)value;
				mTech.Redraw(false);
			}
			Glob.DataToScreen(EGTag.JawOffset);
		}
	}
	double MinJawGap => 210 - MaxJawOffset + (mTech.HasExtraBHGap ? 160 : 0);
	double MaxJawGap => 210 + (mTech.HasExtraBHGap ? 160 : 0);

	double JawLength
	{
		get => mJawLength;
		set
		{
			int red = (mTech.FMachine.UpperJaw.IsReducedSet ? 2803: 3123) - 5;
			// This length is stepped over in the direction of the change. With a reduced set,
			// moving up to 2798 lands on 2803, and moving down to it lands on 2793.
			if (MiscExtensions1.EQ(value, red)) value += 5 * (mJawLength < value ? 1 : -1);
			int[] compose = mTech.FMachine.GetJawComposition(value + 0.5, mLeftHorn, mRightHorn)
				.ToArray();
			if (mJawKind == EJawKind.NewCore)
			{
				mOp.NewCore = true;
				mOp.JawComposition = compose;
				// A new core applies to this fold and to following folds up to the next new core.
				// Other kinds change the composition shared by the whole technology.
				mTech.Ops.After(mOp).TakeWhile(a => !a.NewCore).ForEach(op => op.JawComposition = compose);
			}
			else
				mTech.JawComposition = compose;
			mJawLength = value;

			// A new composition changes MaxJawOffset and therefore the derived gap, so the gap is
			// pulled back into range.
			if (JawGap > MaxJawGap)
				JawGap = MaxJawGap;
			mTech.Sections.ForEach(a => a.TryAdjustCenterX(false));
			mTech.Redraw(false);
			Glob.Refresh();
		}
	}

	bool RetractLeftHorn
	{
		get => mLeftHorn && mOp.Section.UseLeftHorn;
		set
		{
			mOp.Section.UseLeftHorn = mLeftHorn && value;
			mTech.Redraw(false);
		}
	}

	bool RetractRightHorn
	{
		get => mRightHorn && mOp.Section.UseRightHorn;
		set
		{
			mOp.Section.UseRightHorn = mRightHorn && value;
			mTech.Redraw(false);
		}
	}

	int SpanType
	{
		get => mSpanType;
		set
		{
			mSpanType = value;
			// Going to one span merges both lengths. The offset is forced to 0 on an unpinned
			// machine.
			if (mSpanType == 0)
				mTech.SetENWSize(ENWLengthL + ENWLengthR, mTech.FMachine.ENWUnpinned ? 0 : ENWOffset);
			else
				mTech.SetENWSizes(ENWLength / 2, ENWLength / 2, 100, 100);
			Refresh();
		}
	}
	string[] SpanTypes => [MiscExtensions.XL(911), MiscExtensions.XL(912)];

	EJawKind UJawKind
	{
		get => mJawKind;
		set
		{
			mJawKind = value;
			mSection.JawZExtraction = float.NaN;
			mOp.NewCore = value == EJawKind.NewCore;
			if (value != EJawKind.FixedCore)
				mOp.JawComposition = mTech.JawComposition;

			if (value != EJawKind.FixedENW)
			{
				mOp.UsesENWTool = false;
				// Horns that were switched off when ENW was chosen are switched back on from the
				// recorded flags.
				if ((mSection.Flags & FoldSection.EFlags.RetractingLeftHorn) != 0)
					mSection.UseLeftHorn = true;
				if ((mSection.Flags & FoldSection.EFlags.RetractingRightHorn) != 0)
					mSection.UseRightHorn = true;
			}
			else
			{
				if (mTech.ENWTool == null)
					mTech.ENWToolName = ENWTools[0];
				// The horns in use are recorded in the flags before they are disabled, so leaving
				// ENW can restore them.
				if (mSection.UseLeftHorn)
					mSection.Flags |= FoldSection.EFlags.RetractingLeftHorn;
				if (mSection.UseRightHorn)
					mSection.Flags |= FoldSection.EFlags.RetractingRightHorn;
				mSection.UseLeftHorn = mSection.UseRightHorn = false;
				bool prevBladeCrash = mOp.ErrBladeCrash;
				mOp.UsesENWTool = true;
				// The push-in is set only when the fold had no blade crash before ENW was turned
				// on.
				if (!prevBladeCrash)
					mOp.SetPushInBeforeENWInsert();
			}
			mOp.LeftGapIdx = mOp.RightGapIdx = -1;
			mOp.ResetAllGaps();
			Refresh();
		}
	}
	List<GChoiceItem> UJawKinds
	{
		get
		{
			// The final order is FixedENW, Auto, then NewCore on centered-jaw machines. The
			// tooltip about an earlier new core overrides the one about prebend.
			List<GChoiceItem> list = [];
			bool enabled = true;
			int tt = 994;
			if (mOp.UsesENWForPreBend)
			{
				enabled = false;
				tt = 273;
			}
			if (mTech.Ops.Before(mOp).Any(a => a.NewCore))
			{
				enabled = false; tt = 1000;
			}
			list.Add(new(EJawKind.Auto, enabled, tt));

			enabled = true; tt = 996;
			if (mTech.FMachine.ENWTools.Count == 0)
			{
				enabled = false; tt = 299;
			}
			list.Insert(0, new(EJawKind.FixedENW, enabled, tt));

			if (mTech.FMachine.CenteredJaw)
			{
				enabled = true; tt = 997;
				if (mOp == mTech.Ops[0])
				{
					enabled = false; tt = 998;
				}
				list.Add(new(EJawKind.NewCore, enabled, tt));
			}
			return list;
		}
	}

	bool UseENWPrebend
	{
		get => mOp.UsesENWForPreBend;
		set
		{
			mOp.UsesENWForPreBend = value;
			if (value)
				mTargetFrame = new(mOp[EFPhase.PreBend], 0);
			mTech.Redraw(false);
			Glob.Refresh();
		}
	}

	void ENWForAll()
	{
		var ops = mSection.Ops;
		ops.ForEach(a => a.UsesENWTool = true);

		// The ENW is resized only when no fold outside this section uses it.
		if (!mTech.Ops.Except(ops).Any(a => a.UsesENWTool))
		{
			DRange len = new(ops.Select(a => a.XSpanMC));

			// The span is floored to a multiple of 5. For example, a span of 1237 becomes 1235.
			ENWLength = ((int)len.Length / 5) * 5;

			//** Set first section 'CenterX' so span mid & ENW span mid agree
			DRange jaw = new(ops.Select(a => a.JawSpan));
			mOp.Section.CenterX += jaw.Mid - len.Mid;

			if (ops.Any(a => a.ErrENWCrash))
			{
				string pref = mTech.ENWToolName;
				// When a crash is reported, the other listed tools are tried in order and the
				// first one with no crash is kept. If none works, the original tool is restored.
				foreach (string tool in ENWTools)
					if (tool != pref)
					{
						mTech.ENWToolName = tool;
						if (!ops.Any(a => a.ErrENWCrash))
						{
							pref = null;
							break;
						}
					}
				if (pref != null)
					mTech.ENWToolName = pref;
			}
		}
		Glob.Refresh();
	}

}
