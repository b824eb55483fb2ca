/*
 * Builds the tooltip and the editing panel for one bend (a `FoldOp`) and writes panel edits back
 * to that bend. `GetTips` only reads the op. `GetUI` picks which controls to show from the op's
 * flags, and the string names it passes match the private properties declared below; their setters
 * change `mOp` and then refresh the panel or redraw `mTech`. Skipping and unskipping work on a
 * fresh `FoldSeqRequest` built from `mTech`. They find each matching op by intersecting flexes and
 * hand the request to `Retool`.
 */
using Flux.Internal;

namespace Flux {
	internal class FoldOpGlob : FoldGlob {
		public FoldOpGlob(FoldOp op)
			: base(op, op.Tech) {
		}

		public override void GetTips(List<GElement> a) {
			Header("Bend {0}".XL(mOp.SeqNo + 1));
			// Angles are in radians. With interior angles shown, an `Angle` of 2.0 displays as π −
			// 2 ≈ 1.14. Down folds get a negative sign.
			var as_ = FX.Env.UseExteriorAngle ? mOp.Angle : Math.PI - mOp.Angle;
			Info(EGTag.Angle, as_ * (mOp.IsDownFold ? -1 : 1));
			if (!mOp.IsSkipped) {
				if (mOp.IsSideBranch) Info(EGTag.DistToPrevBend, mOp.DistToPrevBend);
				else Info(EGTag.FlangeHeight, mOp.FlangeHeight);
			}
			Infos(EGTag.BendLength, mOp.XSpanMC.Length, EGTag.BendRadius, mOp.Radius);
			if (mOp.XSpans.Length > 1) {
				// The ranges are flattened and differenced from the back, so each entry loses its
				// predecessor, and the first entry is dropped. Ranges (0,100) and (150,300) give
				// 0,100,150,300, then 0,100,50,150, then 100,50,150. Even entries are span lengths
				// and odd entries are gaps.
				var spans = mOp.XSpans.SelectMany(i => new[] { i.Min, i.Max }).ToList();
				for (var i = spans.Count - 1; i >= 1; i--) spans[i] -= spans[i - 1];
				spans.RemoveAt(0);
				var s_ = "";
				var scale = UI.UnitScale;
				// Inch units show two decimals and other units show one.
				var round = UI.Inch ? 2 : 1;
				for (var i = 0; i < spans.Count; i++) {
					if (i.IsEven()) {
						s_ += (spans[i] * scale).ToS(round);
					}
					else {
						// Gaps are prefixed with "-", so the example above reads "100, -50, 150,".
						s_ += "-" + (spans[i] * scale).ToS(round);
					}
					s_ += ", ";
				}
				Info(EGTag.Spans, s_.Trim());
			}
			if (mOp.IsSkipped) {
				Separator("Skipped Because");
				Info(EGTag.Reason, mOp.SkipReason.XL());
			}
			else Info(EGTag.SectionName, mOp.Section.Name);
			if (mOp.HasCustomAirGap)
				Info(EGTag.LinearForce, (mOp.LinearForce / 1000).ToS(1));
			if (BA.DeveloperMC) {
				Separator(EGTag.None);
				Info("UID", mOp.UID);
				Info("DYPushIn", mOp.DYPushIn.Round(1));
				Info("Section.DYPushIn", mOp.Section.DYPushIn.Round(1));
			}
		}

		public override void GetUI(List<GElement> a) {
			Header("Bend {0}".F(mOp.SeqNo + 1));
			if (!mOp.IsSkipped) {
				Number(EGTag.AirGap, "AirGap", 0.2, mTech.FMachine.MaxAirGap, 0.1);
				if (mOp.IsRadiusBend) {
					Number(EGTag.BumpSteps, "BumpSteps", 1, 300, 1);
					Text(EGTag.BumpStepLength, "BumpStepLength");
				}
				if (mOp.IsHem && !mOp.SpecialHeelHem) {
					Number(EGTag.JawHeight, "JawHeightForHem", mOp.HemData.JawZHemRange.Min, mOp.HemData.JawZHemRange.Max, 0.1);
				}
				Choices(EGTag.MorePressure, "Pressure", "Pressures");
				if (mOp.Angle > mTech.FMachine.TwoBladeFoldAngle && !mOp.IsRadiusBend && !mOp.UsesZBWTool) {
					Choices(EGTag.FoldStrokeStrategy, "StrokeStrategy", "StrokeStrategies");
				}

				if (!mOp.IsSectionEnd && !mOp.IsPostBend) {
					CheckBox(EGTag.PreBending, "PreBending", 412);
					if (PreBending) {
						// The lower limit is 20 degrees past the supplement of the first flex's
						// spine angle. A 90° spine gives a range of 110 to 179.
						var min = 180 - mOp.Flexes[0].Spine.Angle.R2D() + 20;
						var max = 179.0;
						Number(EGTag.PrebendAngle, "PrebendAngle", min, max, 1, -1, 413);
					}
				}
				if (mOp.IsPostBend) {
					Choices(EGTag.AddAfter, "AddOpAfter", "SectionOps");
					Button(EGTag.ManualSteps, () => {
						Glob.Current = new ManualStepsGlob(mOp, mTech);
					});
				}
				if (mOp.HasCustomAirGap && mOp.Angle > 40.D2R() && !mOp.IsRadiusBend) {
					CheckBox(EGTag.UseTwoStrokes, "UseTwoStrokesForAirGap");
				}
				if (mOp.IsRadiusBend && mOp.IsDownFold) {
					var b = CheckBox(EGTag.ENWDownRadius, "ENWDownRadius", 1189, mOp);
					var tool = mTech.ENWTool;
					if (tool != null && !tool.ForNegativeBend) {
						b.Disable(1187);
					}
					if (mTech.FMachine.ENWTools.None(t => t.ForNegativeBend)) {
						b.Disable(299);
					}
				}
				var c = mTech.Settings.ZBWConfig;
				if (c.ACBUInstalled || c.ACBLInstalled) {
					var b = CheckBox(EGTag.UseFACB, "UsesACB", 0, mOp);
					// The ACB box stays enabled only for the `Measure` and `Fallback` problem
					// states. Any other state disables it and shows the problem in the tooltip.
					if (mOp.ACB.Problem != FACBMeasure.EProblem.Measure && mOp.ACB.Problem != FACBMeasure.EProblem.Fallback) {
						b.Disabled = true;
						b.ToolTip = "{0} : {1}".F("ACB".XL(), mOp.ACB.Problem.XL());
					}
				}
				if (Groups.Count > 1) Button(EGTag.UngroupBend, Ungroup);
				var ski = Button(EGTag.SkipForBending, SkipForFolding);
				// Skipping is blocked when at most one op is still unskipped, and always for a
				// post bend.
				if (mTech.Ops.Count(m => !m.IsSkipped) <= 1) ski.Disable(305);
				if (mOp.IsPostBend) ski.Disabled = true;
				if (mOp.IsSectionStart || mOp.Section.Ops.Any(p => p.IsPreBend)) {
					var secs = mTech.Sections.ToList();
					var s = mOp.Section;
					var i = secs.IndexOf(s);
					// `i >= 1` excludes the first section and a section that is not found. A
					// `CardinalDir` of -1 never merges.
					if (i >= 1 && secs[i - 1].CardinalDir == s.CardinalDir && s.CardinalDir != -1) {
						Button(EGTag.MergeWithPrev, mOp.MergeWithPreviousSide, 377);
					}
				}
				else {
					Button(EGTag.SplitSideHere, mOp.SplitSideHere, 284);
				}
				// The upper limit sits just under `Steps.Count`, so the slider's whole part never
				// reaches `Steps.Count`.
				Slider(EGTag.Simulate, "SimulateLie", 0, mOp.Steps.Count - 0.0001, mTech);
				AddMaskErrorUI(mOp);
				Button("Crash Stage", ShowCrashStage);
				Navigate(GNavigate.EDir.Up, EGTag.ToFoldSection, mOp.Section);
			}
			else {
				// Skip reasons other than the three listed leave 0 as the button's number.
				var i = 0;
				switch (mOp.SkipReason) {
					case FoldOp.ESkipReason.AutoSidePreBend:
						i = 376;
						break;
					case FoldOp.ESkipReason.DifferentAngle:
						i = 1162;
						break;
					case FoldOp.ESkipReason.DifferentRadius:
						i = 1163;
						break;
				}
				Button(EGTag.UnskipForBending, () => Unskip(new[] { mOp }), i, mOp.CantUnskip);
				// This query is lazy: `Count()` runs it now, and the button's action runs it again
				// when clicked.
				var ops = mTech.Ops.Where(q => q.IsSkipped && !q.CantUnskip);
				if (ops.Count() > 1) Button(EGTag.UnskipAllForBending, () => Unskip(ops));
			}
			Navigate(GNavigate.EDir.Prev, EGTag.PrevFold, () => GotoStage(-1));
			Navigate(GNavigate.EDir.Next, EGTag.NextFold, () => GotoStage(+1));
		}

		double AirGap {
			get => mOp.AirGap;
			set {
				mOp.AirGap = value;
				Glob.Refresh();
			}
		}

		double BumpSteps {
			get => mOp.BumpStepCount;
			set {
				// Adding 0.5 before truncating rounds to the nearest count, so 3.6 becomes 4.
				mOp.BumpStepCount = (int)(value + 0.5);
				Glob.DataToScreen(EGTag.BumpStepLength, EGTag.BumpSteps);
			}
		}

		/// <summary>
		/// The step length is clamped to the range 1 to 10. A flat width of 50 with 4 steps gives
		/// 12.5, which shows as about 10.
		/// </summary>
		string BumpStepLength => ((mOp.FlatWidth / mOp.BumpStepCount).Clamp(1, 10) + 0.001).ToS(3);

		int Pressure {
			// The nullable flag maps onto the `Pressures` order: false is 0 (Low), true is 1
			// (Normal), null is 2 (Default).
			get => mOp.PressureMultiplier == null ? 2 : mOp.PressureMultiplier == true ? 1 : 0;
			set => mOp.PressureMultiplier = value == 0 ? false : value == 1 ? true : null;
		}

		static string[] Pressures => "Low Normal Default".XLSplit();

		int StrokeStrategy {
			// Index 1 is "Move X & Up", the second `StrokeStrategies` entry.
			get => mOp.TwoStepUsingXFeed ? 1 : 0;
			set {
				mOp.TwoStepUsingXFeed = value == 1;
				mTech.Redraw(false);
			}
		}
		static string[] StrokeStrategies => "Up & Rise X,Move X & Up".XLSplit();

		List<List<E3Flex>> Groups => mOp.UngroupSets;

		void ShowCrashStage() {
			var m3 = new Model3();
			foreach (var i in mOp.GetEntireCrashStage().NonNull()) m3.Entities.Add(new E3Mesh(i.ToMesh()) { Color = Color32.Random });
			Hub.Edit(new Part { Model = m3 });
		}

		void SkipForFolding() {
			var req = new FoldSeqRequest(mTech);
			// Only the first intersecting op across all sides is skipped. If none intersects,
			// nothing is retooled.
			var op = req.Sides.SelectMany(a => a.Ops).FirstOrDefault(a => a.Flexes.Intersects(mOp.Flexes));
			if (op != null) {
				op.Skipped = true;
				op.SkipReason = FoldOp.ESkipReason.SkippedByUser;
				mTech.Retool(req);
			}
		}

		void Unskip(IEnumerable<FoldOp> ops) {
			var req = new FoldSeqRequest(mTech);
			var op1 = req.Sides.SelectMany(a => a.Ops);
			foreach (var op in ops) {
				var match = op1.FirstOrDefault(a => a.Flexes.Intersects(op.Flexes));
				if (match != null) match.Skipped = false;
			}
			// Pinning the current solution name keeps the retool on the same solution.
			req.UseThisSolution = mTech.SolutionName;
			mTech.Retool(req);
		}

		void Ungroup() {
			mOp.Ungroup(Groups);
			BHub.ClearSelection();
			mTech.Redraw(false);
		}

		bool UseTwoStrokesForAirGap {
			get => mOp.UseTwoStrokesForAirGap;
			set {
				mOp.UseTwoStrokesForAirGap = value;
				mTech.Redraw(false);
			}
		}

		double PrebendAngle {
			get => mOp.PrebendAngle.R2D();
			set {
				mOp.PrebendAngle = value.D2R();
				var i = mOp.PostBend.SeqNo;
				// Every section op from this bend through its post bend is marked for re-meshing.
				// The frame then jumps to the last step whose text contains "Fold".
				foreach (var i1 in mOp.Section.Ops.Where(a => a.SeqNo >= mOp.SeqNo && a.SeqNo <= i)) i1.Dirty(EFStatus.Meshing);
				mTech.Redraw(false);
				mTech.SimFrame = new FSimFrame(mOp.Steps.Last(a => a.ToString().Contains("Fold")), 1);
			}
		}

		bool PreBending {
			get => mOp.Flexes[0].PhaseCount > 1;
			set {
				// This return stops a second prebend from being added when the value is unchanged.
				if (value == PreBending) return;
				if (value) {
					// The warning appears once per `mTech` and never while testing.
					if (!mTech.PostBendWarned && !BA.Testing) {
						mTech.PostBendWarned = true;
						MsgBox.Display(MsgBox.EStyle.OK | MsgBox.EStyle.Exclaim,
							"Prebend Pressure Settings".XL(), "ENWPreBendUsage".XL());
					}
					mTech.AddPreBend(mOp);
				}
				else {
					var a = mTech.RemovePreBend(mOp);
					BHub.Selection = a;
					mTech.SimFrame = new FSimFrame(a);
				}
				Glob.Refresh();
			}
		}

		List<int> SectionOps {
			get {
				if (!mOp.IsPostBend) return null;
				// Returns the 1-based numbers of the section ops from the prebend onward, leaving
				// this op out, or null when this op is not a post bend.
				return mOp.Section.Ops.Where(a => a.SeqNo >= mOp.PreBend.SeqNo).Except(mOp).Select(a => a.SeqNo + 1).ToList();
			}
		}

		int AddOpAfter {
			get {
				if (!mOp.IsPostBend) return -1;
				// The selected choice is the previous op's position in `SectionOps`.
				return SectionOps.IndexOf(mOp.PrevOp.SeqNo + 1);
			}
			set {
				var s = mOp.Section;
				var os = s.Ops;
				// The op is removed first, so the lookup finds the chosen predecessor among the
				// remaining ops and the op is reinserted right after it. `SectionOps` already
				// excludes `mOp`, so `value` indexes the same list as before the removal.
				os.Remove(mOp);
				int i = os.IndexOf(a => a.SeqNo == SectionOps[value] - 1);
				os.Insert(i + 1, mOp);
				s.Ops = os;
				mTech.Redraw(false);
				Glob.Refresh();
			}
		}

		float JawHeightForHem {
			// Read back rounded to one decimal.
			get => (float)mOp.CustomJawZHem.Round(1);
			set {
				mOp.CustomJawZHem = value;
				Glob.Refresh();
			}
		}
	}
}
