/*
 * Builds the property panel for a part-loading stage or for the first operation of a fold section,
 * and lets the panel edit gauge positions, centering angle, rotor center and Ergo plier grips. The
 * Make overloads reduce every caller to one stage and build a glob only for a loading stage or a
 * section-start op. GetUI runs Init first, which picks a mode (back gauge, front gauge, two KB40
 * variants or Ergo) and fills mMode, mSectionBG, mThetas and mErgo; the properties below depend on
 * those fields. The UI builders receive property names as strings, and each matches a property
 * here. Setters write into the load stage, the section held in mSectionBG, or the Ergo centering
 * object, then redraw or refresh. GotoFrame and ady move the simulation to the step that matches
 * the focused control.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
	using Internal;
	internal class FLoadingGlob : FoldGlob
	{
		public class Proxy
		{
			public FSimStage Stage;
		}
		private enum EMode { BG, FG, KB40_BG, KB40_FG, Ergo }
		/// <summary>
		/// Init overwrites this with BG before choosing the real mode, so the Ergo default only
		/// holds until GetUI first runs.
		/// </summary>
		private EMode mMode = EMode.Ergo;
		public static FLoadingGlob Make(FLoadStage stage)
			=> Make1(stage);
		public static FLoadingGlob Make(FoldRotorSelectProxy proxy)
			=> Make1(proxy.Tech.SimStage);
		public static FLoadingGlob Make(FoldBGSelectProxy proxy)
			=> Make1(proxy.Tech.SimStage);
		public static FLoadingGlob Make(Proxy proxy)
			=> Make1(proxy.Stage);
		/// <summary>
		/// Returns null for any stage that is neither a load stage nor an op that starts a section.
		/// </summary>
		private static FLoadingGlob Make1(FSimStage stage)
		{
			if (stage is FLoadStage || (stage is FoldOp fo && fo.IsSectionStart))
			{
				// When the glob is for a stage other than the one being simulated, the simulation
				// frame is moved to that stage first.
				if (stage != stage.Tech.SimStage)
					stage.Tech.SimFrame = new FSimFrame(stage);
				return new FLoadingGlob(stage);
			}
			return null;
		}
		/// <summary>
		/// Created on the first front-gauge AutoPlace and kept, so repeated presses reuse one
		/// placer.
		/// </summary>
		FoldFGPlacer mFGPlacer;
		/// <summary>
		/// Index of the next candidate placement that AutoPlace tries; manual gauge edits reset it
		/// to 0.
		/// </summary>
		protected int mnPlacement;
		private FoldSection mSectionBG;
		private readonly double mBGMaxOffsetY;
		private FLoadingGlob(FSimStage stage) : base(stage, stage.Tech)
		{
			FPartCentering pcen = mTech.Centering;
			FLoadStage load = mTech.Loading;
			mPCen = pcen;
			mLoad = load;
			if (mTech.FMachine is FoldMachine7K f7K)
				mMargin = f7K.FrontG.Margin;
			mBGMaxOffsetY = mTech.FMachine.BGMaxOffsetY;
		}
		/// <summary>
		/// Part outline span, in model units, above which ErgoPliers offers a third choice.
		/// </summary>
		const int MIN_LEN_FOR_BOTH = 180;
		private readonly Vector2 mMargin;
		private readonly FPartCentering mPCen;
		private readonly FLoadStage mLoad;
		public override void OnFocused(GElement elem)
			=> GotoFrame(elem.Tag);
		protected override void OnDetach()
		{
			if (IsKB40)
				mPCen.UpdateKB40Stack();
		}
		public override void GetUI(List<GElement> set)
		{
			Init();
			if (mStage is FoldOp fo)
				Header(270.XL() + ": " + fo.Section.Name);
			if (IsKB40)
			{
				Choices(EGTag.StackAngle, @"StackAngle", @"StackAngles", true, false, 0);
				Choices(EGTag.LoadMode, @"LoadMode", @"LoadModes", true, false, 0);
			}
			bool fgr = true;
			// The centering-angle list is shown in every mode except BG, where LTU_300T machines
			// still get it; other BG cases show the recenter checkbox instead.
			if (mMode != EMode.BG || mTech.FMachine.Kind == FoldMachine.EKind.LTU_300T)
			{
				Choices(EGTag.CenteringAngle, @"CenterTheta", @"CenteringThetas", true, false, 4952);
			}
			else
			{
				if (mSection.GripType.CanSlip() && mTech.Rotary)
				{
					var recenter = CheckBox(EGTag.Recenter1, @"Recenter", mSection.IsBGMIssing ? 1072 : 1073);
					if (!mTech.Settings.ZBWConfig.BGInstalled && !Recenter)
						recenter.Disable(1075);
				}
				// In BG mode the gauging sections appear only when recentering is on or the
				// machine has no rotor.
				fgr = Recenter || !mTech.Rotary;
			}
			if (mMode == EMode.Ergo)
			{
				using (new Glob.Expander(this, EGTag.ErgoCentering, true, null, 0))
				{
					var s1 = Choices(EGTag.ErgoSide1, @"ErgoSide", @"ErgoSides", true, false, 4763);
					// The first Ergo side choice is disabled when the part's X span exceeds the
					// machine's Ergo limit.
					if ((mSectionBG.Ops[0].ZeroPoseSheet.Bound.XSpan.Length > mTech.FMachine.Settings.ErgoLimit))
						s1.Disable(4953);
					if (ErgoSide != 0)
					{
						Choices(EGTag.ErgoPlier, @"ErgoPlier", @"ErgoPliers", true, false, 4764);
						// ErgoPlier 0 shows only the left grip field, 1 only the right, and 2
						// both.
						if (ErgoPlier != 1)
							Number(EGTag.ZGripL, @"ErgoPlierL", -9999, 9999, step: 10, prec: 1, differ: 4765);
						if (ErgoPlier != 0)
							Number(EGTag.ZGripR, @"ErgoPlierR", -9999, 9999, step: 10, prec: 1, differ: 4765);
						if (ErgoPlier != 2)
						{
							CheckBox(EGTag.ErgoRegrip, @"ErgoRegrip", 4766);
							// The regrip field edits the other plier: with plier 1 it binds
							// ErgoPlierL, with plier 0 it binds ErgoPlierR.
							var pname = ErgoPlier == 1 ? @"ErgoPlierL" : @"ErgoPlierR";
							if (ErgoRegrip)
								Number(EGTag.ZRegrip, pname, -9999, 9999, step: 10, prec: 1, differ: 4767);
						}
					}
				}
			}
			if (mMode == EMode.FG)
			{
				if (mLoad.CanUseRearPliers() && mLoad.CanUseVacuumPickup)
					Choices(EGTag.PickupChoice, @"PickupChoice", @"PickupChoices", true, false, 0);
			}
			if (mTech.Rotary)
			{
				using (new Glob.Expander(this, EGTag.FirstSide, false, null, 0))
				{
					if (mSectionBG.HandlingSwitchable)
						Choices(EGTag.Handling, @"Handling", @"Handlings", true, false, 0);
					var range = new DRange(-1500, 1500);
					// For edge grip on a C-type rotor, the Y maximum keeps the rotor inside its
					// travel. For example, hub Y 100, push-in 20 and rotor max 800 give 800 − 120
					// − 1 = 679.
					if (mTech.FMachine.HasCTypeRotor && mSectionBG.GripType == FZCode.EGrip.Edge)
					{
						var posy = mSectionBG.Ops[0].HubAt0.Org.Y + mSectionBG.DYPushIn;
						var maxy = ((FoldMachine7K)mTech.FMachine).RotorY.Max;
						range.Max = (maxy - posy - 1).RoundN();
					}
					NumberPair(EGTag.RotorXY, @"CenterX", -1500, 1500, 10, @",", EGTag.PositionY, @"CenterY", range.Min, range.Max, 10, 4955, 0);
					Button(EGTag.Propagate, CenterPropagate, 884);
					Number(EGTag.SpeedPercent, @"SpeedPercent", 1, 100, prec: 0, differ: 4956);
				}
			}
			if (fgr)
			{
				using (new Glob.Expander(this, EGTag.Gauging, true, null, 0))
				{
					Button(EGTag.BGAutoPlace, AutoPlace, 197);
					if (IsBack && mTech.Settings.TBCPusher)
					{
						var okay = mSectionBG.SuitableForPusher;
						// The pusher flag is cleared before the checkbox is built, so an
						// unsuitable section never keeps it on.
						if (!okay)
						{
							mSectionBG.UsePusher = false;
						}
						var pusher = CheckBox(EGTag.UseTBCPusher, @"UsePusher", 4592, mSectionBG);
						pusher.Disabled = !okay;
						pusher.ToolTip = Markdown.Render(4592.XL());
					}
					Number(EGTag.BGXSlack, @"Slack", -5, 5, 0.1, -1);
				}
				using (new Glob.Expander(this, EGTag.FinePosition, false, null, 0))
				{
					if (IsFront)
					{
						NumberPair(EGTag.Gauge1XY, @"FGLeftX", 66, 1560, 1, 198, @",", EGTag.Gauge1Y, @"FGLeftY", -500, 500, 1, 199, 2);
						NumberPair(EGTag.Gauge2XY, @"FGRightX", 66, 1560, 1, 198, @",", EGTag.Gauge2Y, @"FGRightY", -500, 500, 1, 199, 2);
					}
					else
					{
						// Back gauge Y may go up to 400 on LTU_7K machines and up to 300 on all
						// others.
						var backmax = mTech.FMachine.Kind == FoldMachine.EKind.LTU_7K ? 400 : 300;
						NumberPair(EGTag.Gauge1XY, @"BGLeftX", -9999, 9999, 1, 198, @",", EGTag.Gauge1Y, @"BGLeftY", 0, backmax, 1, 199, 2);
						NumberPair(EGTag.Gauge2XY, @"BGRightX", -9999, 9999, 1, 198, @",", EGTag.Gauge2Y, @"BGRightY", 0, backmax, 1, 199, 2);
					}
					set.Add(new GTextBox("", EGTag.Untrimmed, this, @"Untrimmed") { ReadOnly = true });
				}
			}
			// The slider maximum sits just below the step count, so the last position still maps
			// to a valid step index.
			Slider(EGTag.Simulate, @"SimulateLie", 0, mStage.Steps.Count - 0.0001, mTech, false, false);
			AddMaskErrorUI(mLoad);
			if (mStage is FLoadStage load)
				Button(@"Rotate Plan", () => load.Plan.Dump());
			if (IsBack)
				Button(@"BGPlacer Dump", BGPlacerDump);
			if (IsKB40)
				Navigate(GNavigate.EDir.Up, EGTag.EditKB40, EditKB40);
			Navigate(GNavigate.EDir.Prev, EGTag.PrevSection, () => SetSection(-1), 196);
			Navigate(GNavigate.EDir.Next, EGTag.NextSection, () => SetSection(1), 196);
			// Jumping the simulation to a starting frame is skipped while testing.
			if (!BA.Testing)
			{
				if (mMode == EMode.Ergo)
					GotoFrame(EGTag.ErgoSide1);
				else
					GotoFrame(mStage is FoldOp ? EGTag.RotorXY : EGTag.FGLeftX);
			}

		}
		protected void AutoPlace()
		{
			// Holding Ctrl restarts the placement cycle from the first candidate.
			if (UI.CtrlPressed)
				mnPlacement = 0;
			if (IsFront)
			{
				if (mFGPlacer is null)
					mFGPlacer = new FoldFGPlacer(mTech);
				mFGPlacer.Apply(mPCen.GaugingTheta, mnPlacement++);
			}
			else
			if (mStage is FLoadStage loadStage)
			{
				// When Place returns false for the requested index, the back-gauge cycle wraps to
				// candidate 0. The front-gauge branch does not wrap here.
				if (!mTech.BGPlacer.Place(loadStage, mnPlacement++))
					mTech.BGPlacer.Place(loadStage, mnPlacement = 0);
			}
			else
			{
				if (!mTech.BGPlacer.Place(mSectionBG, mnPlacement++, false))
					mTech.BGPlacer.Place(mSectionBG, mnPlacement = 0, false);
				if (mSectionBG != mSection)
					throw new NotImplementedException();
			}
			mTech.Redraw(true);
			Glob.DataToScreen(EGTag.All);
		}
		void BGPlacerDump()
		{
			var p = new FoldBGPlacer(mTech);
			p.Prepare(mSectionBG, mSection.Ops[0]);
			p.Dump();
		}
		/// <summary>
		/// A load stage keeps its own back gauge. For a section op, the section's gauges are used,
		/// and writing them clears GripperOutAfterGauging to NaN.
		/// </summary>
		FoldGaugePos BackGauges
		{
			get
			{
				if (mStage is FLoadStage load)
					return load.BackGauge;
				else
					return mSection.Gauges;
			}
			set
			{
				if (mStage is FLoadStage load)
					load.BackGauge = value;
				else
				{
					mSection.BGLeft = value.Left;
					mSection.BGRight = value.Right;
					mSection.GripperOutAfterGauging = float.NaN;
				}
			}
		}
		/// <summary>
		/// The left point is shown mirrored horizontally. The setter mirrors it back and keeps each
		/// point's stored Z.
		/// </summary>
		Point2[] BGPos
		{
			get
			{
				var p = BackGauges;
				return new Point2[] { p.Left.HMirror(), p.Right, };
			}
			set
			{
				var p = BackGauges;
				var nl = value[0].HMirror().ToPoint3(p.Left.Z);
				var nr = value[1].ToPoint3(p.Right.Z);
				// Each new X is checked against the other gauge's old X so the two stay at least
				// 25 apart. For example, with right X 100, a new left X of 90 becomes 75.
				nl = nl.WithX(Math.Min(nl.X, p.Right.X - 25));
				nr = nr.WithX(Math.Max(nr.X, p.Left.X + 25));
				BackGauges = p.WithPos(nl, nr);
				// A manual edit restarts the AutoPlace cycle.
				mnPlacement = 0;
				mTech.Redraw(true);
			}
		}
		double BGLeftX
		{
			get => BGPos[0].X;
			set
			{
				var a = BGPos;
				a[0] = a[0].WithX(value);
				BGPos = a;
			}
		}
		double BGLeftY
		{
			get => BGPos[0].Y;
			set
			{
				var a = BGPos;
				// Left Y is clamped to [BGRightY − max offset, max offset]. For example, with max
				// 50 and right Y 30 the range is [−20, 50].
				a[0] = a[0].WithY(value.Clamp(BGRightY - mBGMaxOffsetY, mBGMaxOffsetY));
				BGPos = a;
			}
		}
		double BGRightX
		{
			get => BGPos[1].X;
			set
			{
				var a = BGPos;
				a[1] = a[1].WithX(value);
				BGPos = a;
			}
		}
		double BGRightY
		{
			get => BGPos[1].Y;
			set
			{
				var a = BGPos;
				a[1] = a[1].WithY(value.Clamp(BGLeftY - mBGMaxOffsetY, mBGMaxOffsetY));
				BGPos = a;
			}
		}
		Vector2 Center
		{
			get => mSectionBG.CenterShift;
			set
			{
				mSectionBG.CenterShift = value;
				Glob.Refresh();
			}
		}
		double CenterX
		{
			get => Center.X;
			// Changing one coordinate keeps the other, and the Center setter refreshes the panel.
			set => Center = Geo.V2(value, CenterY);
		}
		double CenterY
		{
			get => Center.Y;
			set => Center = Geo.V2(CenterX, value);
		}
		/// <summary>
		/// Copies the current section's center shift to each unskipped section, rotated by the
		/// difference between that section's centering angle and this one's.
		/// </summary>
		void CenterPropagate()
		{
			foreach (var s in mTech.UnskippedSections)
			{
				var d = mSectionBG.CenterShift;
				var a0 = mSectionBG.Centering.Theta;
				var a1 = s.Centering.Theta;
				s.CenterShift = d.Rotated(a1 - a0);
			}
			mTech.Redraw(false);
		}
		int CenterTheta
		{
			get
			{
				// BG mode reads the section's centering angle. Other modes read the angle of the
				// front or back gauge on the load stage. The result is the position of that angle
				// in mThetas.
				var a = mSectionBG.Centering.Theta;
				if (mMode != EMode.BG)
				{
					a = IsFront ? mLoad.FrontGauge.Theta : mLoad.BackGauge.Theta;
				}
				return mThetas.IndexOf(b => BA.AngleEQ(b, a));
			}
			set
			{
				if (IsBack)
				{
					// In KB40 mode the value chooses between the stack angle (1) and the
					// first-side angle (any other value) rather than indexing mThetas.
					var angle = IsKB40
						? (value == 1
							? mLoad.KB40StackTheta
							: mLoad.FirstSideTheta)
						: mThetas[value];
					mLoad.SetBackGaugeTheta(angle);
					if (mMode == EMode.Ergo)
						mTech.ErgoCentering.TrySideLoad();
				}
				else
				{
					new FoldFGPlacer(mTech).Apply(mThetas[value]);
					mLoad.KB40StackTheta = mThetas[value];
					mTech.Centering.FGComputed();
				}
				// Whichever branch ran, the edited section becomes the one whose centering angle
				// is mThetas[value].
				mSectionBG = mTech.FindSection(mThetas[value]);
				mTech.Redraw(true);
				Glob.Refresh();
			}
		}
		/// <summary>
		/// Candidate centering angles that Init builds; a HashSet removes exact duplicates before
		/// the array is filled.
		/// </summary>
		double[] mThetas;
		List<string> CenteringThetas
			=> mThetas.Select(GetAngleName).ToList();
		void EditKB40()
			=> PartEditor.Current.Skin = EPartView.KB40;
		int ErgoSide
		{
			// mErgo is only set in Ergo mode, so this getter reports 0 in every other mode.
			get => mErgo == null ? 0 : (int)mErgo.Side;
			set
			{
				mErgo.Side = (FErgoCentering.ESide)value;
				GotoFrame(EGTag.ErgoSide1);
				Glob.Refresh();
			}
		}
		string[] ErgoSides => 4954.XLSplit();
		int ErgoPlier
		{
			get => (int)mErgo.Plier;
			set
			{
				mErgo.Plier = (FErgoCentering.EPlier)value;
				Glob.Refresh();
			}
		}
		string[] ErgoPliers
		{
			get
			{
				// The third option appears only for extruded models whose top outline is longer
				// than MIN_LEN_FOR_BOTH.
				int n = mTech.Model.IsExtrudedF && mErgo.OutlineTopSpan.Length > MIN_LEN_FOR_BOTH ? 3 : 2;
				return 4761.XLSplit(n);
			}
		}
		double ErgoPlierL
		{
			get => -mErgo.GripL.X;
			// The left grip is stored with a negative X and shown as positive. The value is
			// clamped to [−GetMinPosX(Left), 9999] before negation, and Y is left as NaN.
			set => mErgo.GripL = new Point2(-value.Clamp(-mErgo.GetMinPosX(FErgoCentering.EPlier.Left), 9999), double.NaN);
		}
		double ErgoPlierR
		{
			get => mErgo.GripR.X;
			set => mErgo.GripR = new Point2(value.Clamp(mErgo.GetMinPosX(FErgoCentering.EPlier.Right), 9999), double.NaN);
		}
		bool ErgoRegrip
		{
			get => mErgo.Regrip;
			set
			{
				mErgo.Regrip = value;
				Glob.Refresh();
			}
		}
		Point2[] FGPos
		{
			get
			{
				// The UI shows the left X mirrored and both points shifted by the notch offset.
				// The setter applies the exact inverse, e.g. stored left X = notchX − shown X.
				var (notchX, notchY) = NotchOffset;
				var p = mLoad.FrontGauge;
				return new Point2[] { new Point2(-p.Left.X + notchX, p.Left.Y + notchY), new Point2(p.Right.X + notchX, p.Right.Y + notchY), };
			}
			set
			{
				var (notchX, notchY) = NotchOffset;
				var nl = value[0];
				var nr = value[1];
				nl = new Point2(notchX - nl.X, nl.Y - notchY);
				nr = new Point2(nr.X - notchX, nr.Y - notchY);
				// The angle and the Normal kind of the current front gauge carry over into the new
				// position.
				mLoad.FrontGauge = new FoldGaugePos(mLoad, mLoad.FrontGauge.Theta, nl, nr, mLoad.FrontGauge.Kind == FoldGaugePos.EKind.Normal);
				mTech.Redraw(true);
			}
		}
		(double, double) NotchOffset
			=> mPCen.Notch ? (-mMargin.X, mMargin.Y) : (0, 0);
		double FGLeftX
		{
			get => FGPos[0].X;
			set
			{
				var a = FGPos;
				a[0] = a[0].WithX(value);
				FGPos = a;
			}
		}
		double FGLeftY
		{
			get => FGPos[0].Y;
			set
			{
				var a = FGPos;
				a[0] = a[0].WithY(value);
				FGPos = a;
			}
		}
		double FGRightX
		{
			get => FGPos[1].X;
			set
			{
				var a = FGPos;
				a[1] = a[1].WithX(value);
				FGPos = a;
			}
		}
		double FGRightY
		{
			get => FGPos[1].Y;
			set
			{
				var a = FGPos;
				a[1] = a[1].WithY(value);
				FGPos = a;
			}
		}
		int Handling
		{
			// Value 1 means edge grip and 0 means corner grip.
			get => mSectionBG.GripType == FZCode.EGrip.Edge ? 1 : 0;
			set
			{
				mSectionBG.GripType = (FZCode.EGrip)(value == 1 ? FZCode.EGrip.Edge : FZCode.EGrip.Corner);
				Glob.Refresh();
				// Switching to corner grip resets the grip position when the loader reports a
				// gripper overrun.
				if (value == 0 && mLoad.ErrGripperOverrun)
					mSectionBG.ResetGripPosition();
			}
		}
		string[] Handlings => 4873.XLSplit();
		int LoadMode
		{
			get => mPCen.KB40LoadMode != FPartCentering.ELoadMode.Flat ? 1 : 0;
			set
			{
				UpdateKB40(front: value == 1);
				GotoFrame(EGTag.LoadMode);
			}
		}
		string[] LoadModes => new[] { FPartCentering.ELoadMode.Flat.XL(), FPartCentering.ELoadMode.KB40.XL() };
		int PickupChoice
		{
			// Value 0 means rear pliers are in use, 1 means vacuum; the setter only records a
			// preference, so the getter may still report rear pliers.
			get => mLoad.UseRearPliers() ? 0 : 1;
			set
			{
				mLoad.PreferVacuumPickup = value == 1;
				GotoFrame(EGTag.PickupChoice);
				Glob.Refresh();
			}
		}
		string[] PickupChoices => new[] { 939.XL(), 940.XL() };
		bool Recenter
		{
			get => mSection.DoRecenter;
			set
			{
				mSection.DoRecenter = value;
				// Toggling recenter resets the grip, then AutoPlace runs again so the gauges match
				// the new grip.
				if (value)
					mSection.ResetGripForRecenter();
				else
					mSection.ResetGripPosition();
				AutoPlace();
				GotoFrame(EGTag.Recenter1);
				Glob.Refresh();
			}
		}
		void SetSection(int delta)
		{
			// Lists the first unskipped op of every unskipped section, with the load stage first
			// on rotary machines, and steps through it by delta using Wrap over the list count.
			var list = mTech.UnskippedSections.Select(a => a.Ops.First(o => !o.IsSkipped)).OfType<FSimStage>().ToList();
			if (mTech.Rotary)
				list.Insert(0, mLoad);
			var index = list.IndexOf(mStage).Wrap(list.Count, delta);
			mTech.SimFrame = new FSimFrame(list[index]);
			BHub.Selection = new Proxy { Stage = list[index] };
		}
		double SpeedPercent
		{
			get => mSectionBG.Centering.Speed;
			// Rounds to the nearest whole percent and clamps to 1–100, e.g. 42.6 becomes 43.
			set => mSectionBG.Centering.Speed = (int)(value + 0.5).Clamp(1, 100);
		}
		int StackAngle
		{
			get => GetAngleN(mPCen.KB40StackTheta);
			set
			{
				// Choice n stands for a stack angle of n × 90°.
				UpdateKB40(stack: (value * Math.PI / 2).NormalizeAngle());
				GotoFrame(EGTag.StackAngle);
			}
		}
		List<string> StackAngles => 4.Generate(n => GetAngleName((n * 90).D2R())).ToList();
		string Untrimmed
		{
			get
			{
				// Picks an entry from the translated list: front uses 0 when notched and 1
				// otherwise; back uses 2 for a finger, 1 for a corner and 0 otherwise.
				int n =
					IsFront ? (mPCen.Notch ? 0 : 1)
					: mSectionBG.BGFinger ? 2
					: mSectionBG.BGCorner ? 1
					: 0;
				return 4950.XLSplit()[n];
			}
		}
		double ZPosition
		{
			get => mSectionBG.BGLeft.Z;
			set
			{
				// Both back gauges always get the same Z.
				mSectionBG.BGLeft = Geo.P3(mSectionBG.BGLeft.X, mSectionBG.BGLeft.Y, value);
				mSectionBG.BGRight = Geo.P3(mSectionBG.BGRight.X, mSectionBG.BGRight.Y, value);
				mnPlacement = 0;
			}
		}
		float Slack
		{
			get => IsFront ? mTech.Ops[0].Settings.FGXSlack : mSectionBG.Ops[0].Settings.BGXSlack;
			set
			{
				if (IsFront)
					mTech.Ops[0].Settings.FGXSlack = value;
				else
					mSectionBG.Ops[0].Settings.BGXSlack = value;
				mTech.Redraw(false);
			}
		}
		int GetAngleN(double f)
		{
			// Moves the angle into [0, 2π), rounds it to whole degrees and returns its
			// quarter-turn index, or −1 off a quarter. For example, −π/2 becomes 270° → 3, and 45°
			// → −1.
			f = f.NormalizeAngle();
			if (f < 0)
				f += 2 * Math.PI;
			var dn = f.R2D().RoundN();
			var r = dn / 90;
			return r * 90 == dn ? r : -1;
		}
		string GetAngleName(double f)
		{
			// The displayed degrees include the machine's rotation offset, but the section name is
			// looked up with the raw angle.
			var a = (f + mTech.GetRotazioneOffset()).NormalizeAngle();
			var name = a.R2D().ToS(0) + "°";
			var section = mTech.FindSection(f);
			if (section != null)
				name += " ~ " + section.Name;
			return name;
		}
		/// <summary>
		/// Maps the focused control to a simulation phase and lie fraction. The || chains try
		/// phases in order and stop at the first one the stage has; Simulate never moves the frame.
		/// </summary>
		bool GotoFrame(EGTag tag)
			=> tag switch
			{
				EGTag.Simulate => false,
				EGTag.ZRegrip => ady(EFPhase.RearHold, 0.375),
				EGTag.ErgoPlier or EGTag.ErgoSide1 or EGTag.ErgoRegrip => ady(EFPhase.RearHold, 0.0),
				EGTag.ZGripL or EGTag.ZGripR => ady(EFPhase.RearHold, 0.0),
				EGTag.StackAngle => ady(EFPhase.Placement, 0.0),
				EGTag.PickupChoice => ady(EFPhase.EdgeController) || ady(EFPhase.Grip),
				EGTag.Recenter1 => ady(EFPhase.PreCentering) || ady(EFPhase.GuideCentered) || ady(EFPhase.Grip),
				_ => ady(EFPhase.RearHold) || ady(EFPhase.PreCentering) || ady(EFPhase.Placement) || ady(EFPhase.Grip),
			};
		bool IsKB40 => mMode is EMode.KB40_BG or EMode.KB40_FG;
		bool IsFront => mMode is EMode.FG or EMode.KB40_FG;
		bool IsBack => !IsFront;
		FErgoCentering mErgo;
		/// <summary>
		/// Must run before any property read, since it sets the mode, the edited section, the angle
		/// list and the Ergo link.
		/// </summary>
		void Init()
		{
			mMode = EMode.BG;
			if (mStage is FLoadStage)
			{
				if (mTech.UsingKB40)
					mMode = mPCen.KB40LoadMode == FPartCentering.ELoadMode.KB40 ? EMode.KB40_FG : EMode.KB40_BG;
				else
					mMode = mTech.FMachine.Kind == FoldMachine.EKind.LTU_7K ? EMode.Ergo : mTech.FMachine.HasFrontGauge ? EMode.FG : EMode.BG;
			}
			if (mStage is FLoadStage)
				mSectionBG = mTech.FindSection(IsFront ? mPCen.GaugingTheta : mPCen.BackGaugingTheta);
			// Falls back to the glob's own section when no section matches the gauging angle, and
			// also for section ops.
			mSectionBG ??= mSection;
			var hs = new HashSet<double>();
			if (mMode is EMode.KB40_BG or EMode.Ergo)
				hs.Add(mSection.Centering.Theta);
			switch (mMode)
			{
				case EMode.BG:
				case EMode.Ergo:
					hs.AddRange(mTech.UnskippedSections.Select(a => a.Centering.Theta));
					break;
				case EMode.FG:
					hs.AddRange(new FoldFGPlacer(mTech).GetThetas());
					break;
				case EMode.KB40_FG:
					hs.Add(mLoad.KB40StackTheta);
					break;
				case EMode.KB40_BG:
					// In KB40_BG the stack angle is offered only when some section uses it.
					if (mTech.FindSection(mLoad.KB40StackTheta) != null)
						hs.Add(mLoad.KB40StackTheta);
					break;
			}
			mThetas = hs.ToArray();
			if (mMode == EMode.Ergo)
			{
				mErgo = mTech.ErgoCentering;
			}
		}
		/// <summary>
		/// NaN and null arguments keep the current stack angle, load mode and flip state.
		/// </summary>
		void UpdateKB40(double stack = double.NaN, bool? front = null, bool? flipped = null)
		{
			if (stack.IsNaN())
				stack = mPCen.KB40StackTheta;
			front ??= mPCen.KB40LoadMode == FPartCentering.ELoadMode.KB40;
			flipped ??= mPCen.KB40Flipped;
			mPCen.UpdateKB40Stack();
			mPCen.SwitchToKB40StackTheta(stack, front.Value ? FPartCentering.ELoadMode.KB40 : FPartCentering.ELoadMode.Flat, flipped.Value);
			mTech.Redraw(true);
			Glob.Refresh();
		}
		bool ady(EFPhase phase, double lie = 1.0)
		{
			// Returns false, leaving the frame unchanged, when the stage has no step for that
			// phase; otherwise it moves to that step at the given lie.
			var step = mStage[phase];
			if (step == null)
				return false;
			mTech.SimFrame = new FSimFrame(step, lie);
			mTech.DoNudge();
			Glob.DataToScreen(EGTag.Simulate);
			return true;
		}
	}
}
