/*
 * Runs the property panel for a suction-cup gripper in a bending cell. It builds the tooltip and
 * UI rows and moves the gripper relative to the part: position, angle, surface plane and side. It
 * also manages grip configurations, which are saved and loaded by name and switch individual cups
 * on or off. UI rows are bound by name strings such as "Gripper", "Grippers", "GripConfig",
 * "Filtered" and "GripConfigName" to the properties declared below. mGripConfig is a lazy cache
 * that save, delete and gripper changes set to null so the next read re-resolves it, and
 * mShowSaveConfig is a one-shot flag that Actions sets and the next GetUI consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using static System.Math;
using Image = System.Windows.Controls.Image;

namespace Flux
{
	[Glob(Draw = true)]
	class BCupGripGlob : BGripperGlob
	{
		/// <summary>
		/// Static, so the filter choice is shared by every instance; the constructor turns it off
		/// for good when BA.Testing is set.
		/// </summary>
		static bool			mFiltered = true;
		/// <summary>
		/// Kept equal to mComponent.Item; the Gripper setter assigns both together.
		/// </summary>
		BCupGrip		mGrip;
		GExpander		mSaveGrip;
		/// <summary>
		/// Set by the SaveConfig menu entry; GetUI shows the save expander once and clears it.
		/// </summary>
		bool			mShowSaveConfig;
		/// <summary>
		/// Cache for the GripConfig property; null means resolve again from the grip source.
		/// </summary>
		BGripConfig		mGripConfig;
		/// <summary>
		/// Overwritten with a fresh GetNewName result each time the save expander is built.
		/// </summary>
		string			mGripConfigName = "";

		/// <summary>
		/// Returns null when the owner's sim stage is a BCDeposit or the item is not a BCupGrip. A
		/// null Owner skips the deposit test instead of failing.
		/// </summary>
		public static BCupGripGlob Make(BCComponent comp) 
		{
			if (comp.Owner?.Tech.SimStage is BCDeposit)
				return null;
			if (comp.Item is not BCupGrip)
				return null;
			return new BCupGripGlob(comp);
		}

		public static BCupGripGlob Make(BGripperProxy proxy)
		{ return Make(proxy.Cell.GripperBC); }

		BCupGripGlob(BCComponent comp) : base(comp) 
		{
			// Make has already checked the item type, so the cast holds for objects built through
			// Make.
			mGrip = (BCupGrip)comp.Item;
			if (BA.Testing)
				mFiltered = false;
		}

		public override void GetTips(List<GElement> set) 
		{
			// cfg is null when the end-phase grip source holds a non-cup config; it is passed on
			// as null to GetPayload and GetActiveGroups.
			BCupGripConfig cfg = mTech.SimStage.GetGripSource(EBPhase.End).GripConfig as BCupGripConfig;
			if (mCell.Pickup?.ErrGripperSelfCrash == true)
			{
				Info(EGTag.Error, 4935.XL());
				Separator(EGTag.None);
			}
			Infos(EGTag.Gripper, mGrip.Name, EGTag.SuctionCups, $"{mGrip.Cup.Name} x {mGrip.NCups}",
				  EGTag.Weight, $"{mCell.Gripper.Weight} kg", EGTag.Payload, $"{mCell.Gripper.GetPayload(mCell.Settings,cfg)} kg");
			if (mGrip.HasCupGroups)
				Info(EGTag.SuctionGroups, mGrip.GetActiveGroups(cfg).ToCSV(",", "'"));
		}

		public override void GetUI(List<GElement> set) 
		{ 
			Header(5005);

			if (mPickup != null)
			{
				Choices(EGTag.Name, nameVar:"Gripper", optVar:"Grippers", exp:true);
				// GripConfigs is empty unless some saved config belongs to this gripper, so the
				// row appears only then.
				if (GripConfigs.Count > 0)
					Choices(EGTag.Config, "GripConfig", "GripConfigs", exp: true);
				CheckBox(EGTag.Filtered, "Filtered", tip:5039);
			}

			if (CanAddTurnGripper())
				Button(EGTag.TurnGripper, TurnGripper, 4717);

			// The wrist direction picks the second number of the pair. For example, wrist (0, 1,
			// 0.2) gives |1| > |0.2|, so X and Z are edited; otherwise X and Y. With no pose the Z
			// axis is assumed.
			Vector3 wrist = RobotPose?.WristVec ?? Vector3.ZAxis;
			if (Abs(wrist.Y) > Abs(wrist.Z))
				NumberPair(EGTag.PositionXY, "XPosition", -2000, 2000, 5, "," , EGTag.YPosition, "ZPosition", -2000, 2000, 5, tip:4758);
			else
				NumberPair(EGTag.PositionXY, "XPosition", -2000, 2000, 5, ",", EGTag.YPosition, "YPosition", -2000, 2000, 5, tip: 4429);
			Number(EGTag.Angle, "Angle", -Tau, Tau, 5, decimals:0);

			if (mPickup != null || mRegrip != null) 
			{
				Button(EGTag.Actions, Actions);

				if (mShowSaveConfig) 
				{
					// A new unused name is proposed every time the expander opens, and the flag is
					// reset so a later redraw drops the expander.
					mGripConfigName = GetNewName();
					set.Add(mSaveGrip = GetExpander(EGTag.SaveConfig));
					Text(EGTag.Name, "GripConfigName");
					set.Add(GetEndExpander(DoSaveConfig, mSaveGrip));
					mShowSaveConfig = false;
				}
			}

			if (mGrip is BFlexiGripper)
			{
				Button(EGTag.Configure, Configure, 4547);

				// Uses the same filter as CopyGripPos: later regrips that share the current
				// gripper plane.
				if (mTech.Stages.After(GripSrc).OfType<BCRegrip>().Any(a => a.GripperPlane == GripSrc.GripperPlane))
				{
					Button(EGTag.CopyForward, CopyGripPos, 4407);
				}
			}

			GExpander GetExpander(EGTag t) 
			{ return new GExpander(t, Redraw) { NoGang = true, ButtonLook = true, Transient = true }; }
			GEndExpander GetEndExpander(Action a, GExpander ge)
			{ return new GEndExpander(EGTag.OkCancel, a, ge) { NoGang = true, Transient = true }; }

			using (new Expander(this, EGTag.Advanced, false, "BCupGripGlob"))
			{
				// A null from the cast makes the comparison false, so the button only appears for
				// a BCRegrip whose PostPickup is false.
				if ((mTech.SimStage.GetGripSource(EBPhase.End) as BCRegrip)?.PostPickup == false)
				{
					Button(EGTag.GripOtherSide, GripOtherSide, 4386);
				}

				Button(EGTag.SetOnSurface, SetOnSurface, 4388);

				var glove = mCell.IsJawGripPart(mCell.Computer.FlatSize);  // show if we can switch grippers!
				// Relies on enum order: every usage ranked at or above CanMove shows the button,
				// with CanMoveWithClamp getting the detailed message.
				if (glove >= EJawGripUsage.CanMove)
				{
					string msg = 4300.XL();
					if (glove == EJawGripUsage.CanMoveWithClamp)  // more advanced message
						msg = string.Format(10003.XL(),
							mCell.Computer.FlatSize.X.ToS(1),
							mCell.Computer.FlatSize.Y.ToS(1),
							mTech.Owner.Info.Weight.ToS(1),
							mTech.Thickness.ToS(2)
							);
					Button(EGTag.UseJawGrip, () => SwitchGripper(true), msg.Markdown());
				}

				// Called with true to decide whether to show the button, and with false when the
				// button is pressed.
				if (BendOpGlob.AddRegrip(mOp, true))
				{
					Button(EGTag.AddRegrip, () => BendOpGlob.AddRegrip(mOp, false), 4259);
				}

				if (Permit.GripperTool)
					Button(EGTag.CreateGripper, CreateGripper, 10002);
			}

			if (mRegrip != null || mPickup != null)
			{
				Button("Suction Dwg",ShowLeakyCups);
				Button("Gripper Plan",DumpGripperPlan);

				// Profile grippers get no suction-cup navigation; the cup proxy starts at index 0.
				if (!(mGrip is BProfileGrip))
					Navigate(GNavigate.EDir.Up, EGTag.EditSuction, new BSuctionCupProxy(mComponent, 0), tip:5040);

				BCellGlob.AddNavCurrentStage(Stage, set, GNavigate.EDir.Down);
			}

			GotoFrame();
		}

		public override void OnDraw()
		{
			mTech.DrawGripperRings();
			base.OnDraw();
		}

		/// <summary>
		/// The getter is the heading of the gripper X axis in the XY plane, for example VecX
		/// (0,1,0) gives π/2. The setter rotates about the config footprint midpoint: it shifts by
		/// −delta, sets X to the X axis turned by value about Z, derives Y from the kept Z and the
		/// new X, then shifts back by delta. It needs mCell.Pickup with a BCupGripConfig, otherwise
		/// the dereference or cast throws.
		/// </summary>
		double Angle
		{
			get
			{
				var x = GripperCS.VecX;
				return Atan2(x.Y, x.X);
			}
			set
			{
				Vector2 delta = mGrip.FPBound.Midpoint - ((BCupGripConfig)mCell.Pickup.GripConfig).FPBound.Midpoint;
				var cs = GripperCS;
				var z = cs.VecZ;
				cs *= Matrix3.Translation(-delta * cs.To());
				cs.VecX = Vector3.XAxis.Rotate(EAxis.ABS_Z, value);
				cs.VecY = z * cs.VecX;
				cs *= Matrix3.Translation(delta * cs.To());
				GripperCS = cs;
			}
		}

		bool Filtered
		{
			get { return mFiltered; }
			// Refresh rebuilds the Grippers list with the new filter.
			set { mFiltered = value; Refresh(); }
		}

		List<GChoiceItem> GripConfigs
		{
			get
			{
				// Only configs saved for this gripper's name are listed. The default config is put
				// first only when at least one exists, so the count is 0 or at least 2.
				List<GChoiceItem> vals = BGripConfig.All
					.Where(a => a.GripperName == Gripper.Name)
					.Select(a => new GChoiceItem(a.Name, a))
					.ToList();
				if (vals.Count > 0)
					vals.Insert(0, new GChoiceItem(7518.XL(), Gripper.DefaultConfig));
				return vals;
			}
		}

		BGripConfig GripConfig
		{
			get
			{
				// Resolved from the grip source's config name, which is also written to
				// mComponent.Config. A blank name or a failed lookup falls back to the gripper's
				// default config.
				if (mGripConfig != null) return mGripConfig;
				string name = GripSrc.GripConfig.Name;
				if (!name.IsBlank())
				{
					mGripConfig = BGripConfig.Get(name);
					mComponent.Config = name;
				}
				return mGripConfig ?? (mGripConfig = Gripper.DefaultConfig);
			}
			set  // for user selections
			{
				// Reloading happens only on a real change; DoLoadConfig pushes the choice into the
				// grip source and cups.
				if (mGripConfig != value)
				{
					mGripConfig = value;
					DoLoadConfig();
				}
			}
		}

		string GripConfigName
		{
			get { return mGripConfigName; }
			set { if (mGripConfigName != value) mGripConfigName = value; }
		}

		BCupGrip Gripper
		{
			get { return mGrip; }

			set
			{
				// With no pickup, a regrip stage is being edited. Its index is taken before the
				// item swap, and the frame and selection are restored only if that index still
				// holds a BCRegrip.
				if (mPickup == null)  // change regrip stage
				{
					int i = mTech.Stages.IndexOf(mRegrip);
					BHub.ClearSelection();
					mComponent.Item = mGrip = value;
					if (i != -1 && mTech.Stages[i] is BCRegrip)
					{
						mTech.Frame = new SFrame(i);
						BHub.Selection = mTech.Cell.GripperBC;
					}
				}
				else
				{
					// PartFlipped is cleared while the item is swapped and restored afterwards, so
					// the swap happens with the part unflipped.
					bool flipped = mPickup.PartFlipped;
					mPickup.PartFlipped = false;
					mComponent.Item = mGrip = value;
					mPickup.PartFlipped = flipped;
					Redraw();
				}
				// The cup update is deferred through BA.Post. The cache is cleared there so the
				// next GripConfig read resolves against the new gripper.
				BA.Post(() =>
				{
					BCupGrip.UpdateCups(mComponent, mComponent.Mech, mPickup?.GripConfig ?? mGrip.DefaultConfig, -1);
					mGripConfig = null;
				});
				Glob.Refresh();
			}
		}

		List<GChoiceItem> Grippers
		{
			get
			{
				var tt = RenderTooltip;
				var rg = mCell.Computer.GetGrippers(mFiltered, out bool changed);
				// When filtering would hide the current gripper it is appended, so the current
				// choice stays listed. Entries sort by the larger footprint side, so a 300×500
				// footprint sorts as 500.
				var rgCups = mFiltered && !rg.Contains(Gripper) ? rg.Append(Gripper) : rg;
				var vals = rgCups
					.OfType<BCupGrip>()
					.OrderBy(a => Max(a.FPBound.Height, a.FPBound.Width))
					.Select(a => new GChoiceItem(a.Name, a, true, tt))
					.ToList();
				return vals;
			}
		}

		void Actions()
		{ 
			// Entries that do not apply become EGTag.None. Export is left out for flexi and
			// profile grippers, PDF needs a published gripper with a build plan, and Delete needs
			// a non-default selected config.
			EGTag[] menu = new[] { EGTag.AutoShift, EGTag.TurnOffLeaky, EGTag.ResetLeaky, EGTag.SaveConfig,
				(mGrip is BFlexiGripper || mGrip is BProfileGrip) ? EGTag.None : EGTag.ExportGripper,
				mGrip.Flags.HasFlag(BCellItem.EFlags.Published) && mGrip.HasBuildPlan ? EGTag.ExportGripperPDF : EGTag.None,
				GripConfigs.Count > 0 && GripConfig != Gripper.DefaultConfig ? EGTag.DeleteConfig : EGTag.None,
				EGTag.Separator,
				EGTag.Cancel};
			var choice = UI.PickOne(menu);
			switch (choice)
			{
			case EGTag.AutoShift: AutoShift(); break;
			case EGTag.ResetLeaky: ResetAllCups(); break;
			case EGTag.TurnOffLeaky: TurnOffLeakingCups(); break;
			case EGTag.ExportGripper: ExportGripper(); break;
			case EGTag.ExportGripperPDF: ExportGripperPdf(); break;
			case EGTag.SaveConfig: mShowSaveConfig = true; break;
			case EGTag.DeleteConfig: DoDeleteConfig(); break;
			default: break;  // Nil = Cancel
			}
			// Only SaveConfig needs a redraw, so that GetUI builds the save expander.
			if (mShowSaveConfig)
				Refresh();
		}
		
		void AutoShift() 
		{
			// PlaceUsingNFP is tried with 7 and then with 2 when the first returns null; if both
			// fail the pose is left as it is and a red message is shown.
			Matrix3 xfm = mGrip.PlaceUsingNFP(mCell, GripSrc, 7) ??
				mGrip.PlaceUsingNFP(mCell, GripSrc, 2);
			if (xfm != null)
			{
				GripperCS = xfm.ToCS();
				Glob.DataToScreen(EGTag.All);
			}
			else
				FX.Out(EOut.Red, 4413);
		}

		void DoLoadConfig()
		{
			GripSrc.GripConfig = GripConfig;
			double[] args = GripConfig.GripperArgs;
			// For flexi grippers the default config gets a fresh copy of DefaultArgs. Other
			// configs replace Args only when their array length matches, so null or mismatched
			// args leave Args unchanged.
			if (mGrip is BFlexiGripper)
			{
				if (GripConfig == mGrip.DefaultConfig)
					mComponent.Args = mGrip.DefaultArgs.ToArray();
				else if (args?.Length == mComponent.Args.Length)
					mComponent.Args = args;
			}
			if (mGrip != null)
				BCupGrip.UpdateCups(mComponent, mComponent.Mech, GripConfig, 0);
			mComponent.Config = GripConfig.Name;
		}

		void DoSaveConfig()
		{
			// Blank names and the default-entry label are refused, compared case-insensitively.
			if (GripConfigName.IsBlank() || GripConfigName.EqualsIC(7518.XL()))
			{
				FX.Out(EOut.Yellow, 7522.XL(GripConfigName));
				return;
			}

			// For flexi grippers with prefixes, the name must start with one of them, compared
			// case-insensitively.
			if (mGrip is BFlexiGripper flx && !flx.Prefixes.IsBlank() && !flx.Prefixes.Any(p => GripConfigName.StartsWithIC(p)))
			{
				FX.Out(EOut.Yellow, 10008.XL(mGrip.Name, string.Join(", ", flx.Prefixes.Select(p => $"'{p}'"))));
				return;
			}
			
			BGripConfig cfg = GripSrc.GripConfig;
			// An existing file of that name is overwritten only after the user answers Yes.
			if (BA.ExistsRead($@"bgrip:Configs\{GripConfigName}.fxbgripcfg") &&
				MsgBox.Display(MsgBox.EStyle.YesNo , EGTag.SaveConfig.XL(), 7519.XL()) != MsgBox.EResult.Yes)
				return;
			cfg.Name = GripConfigName;
			// The grip source's current config is renamed and saved; only flexi grippers store
			// their component args with it.
			cfg.Save(GripConfigName, mGrip.Name, mGrip is BFlexiGripper ? mComponent.Args : null);
			mGripConfig = null;
			Refresh();
		}

		void DoDeleteConfig()
		{
			// The confirmation defaults to No; only an explicit Yes deletes the file of the
			// selected config.
			if (MsgBox.EResult.Yes != MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultNo, 10000.XL(), 10001.XL()))
				return;
			BA.DeleteFile($@"{BGripConfig.Dir}/{GripConfig.Name}.fxbgripcfg");
			mGripConfig = null;
			Refresh();
		}

		void DumpGripperPlan()
		{
			// Ops are split with Compare, which matches ops on NeedsFlipGrip and GripperPlane, and
			// a grip transform is computed for each resulting group.
			bool Compare(BendOp f, BendOp g) => f.NeedsFlipGrip == g.NeedsFlipGrip && f.GripperPlane == g.GripperPlane;

			if (mCell.Gripper is not BCupGrip)
				return;
			var opslist = mTech.Ops.Split(Compare).ToList();

			foreach (var ops in opslist)
				mCell.RegripExpert.ComputeGripXfm(ops, mCell.Gripper as BCupGrip, true, false);
		}

		void ResetAllCups()
		{
			BCupGripConfig cfg = (BCupGripConfig)GripSrc.GripConfig;
			// The cup state is replaced by BA.MakeArray(1, n) with the same cup count n, and the
			// cell is redrawn.
			GripSrc.GripConfig = cfg.WithCupState(BA.MakeArray(1, cfg.CupState.Length));
			mCell.Redraw();
		}

		void ExportGripper()
		{
			if (FX.GetSaveFilename(null, FileDialog.EPath.SuctionCup, out string fn, mGrip.Name))
				mGrip.SaveAs(fn);
		}

		void ExportGripperPdf()
		{
			if (FX.GetSaveFilename(null, FileDialog.EPath.Clipboard, out string fn, mGrip.Name))
				mGrip.SaveBuildPlan(fn);
		}

		string GetNewName()
		{
			// Starts from the first flexi prefix, or else the gripper name, and counts up until a
			// name is free. For example, with G_1 taken the result is G_2. The loop ends because
			// there are finitely many configs.
			string a = (mGrip as BFlexiGripper)?.Prefixes?.FirstOrDefault() ?? mGrip.Name;

			for (int i = 1; ; i++)
			{
				string n = $"{FX.SanitizeFilename(a)}_{i}";
				if (!BGripConfig.All.Any(a => a.Name.EqualsIC(n)))
					return n;  // free name
			}
		}

		public static object RenderTooltip(object gripper)
		{
			BCupGrip gripperBC = (BCupGrip)gripper;
			// "400x300" becomes "400 x 300". Each line is a "label|value" pair for the markdown
			// panel.
			string size = gripperBC.FPSize.ToS().Replace("x", " x ");
			string tip =
				$"{EGTag.Name.XL()}|{gripperBC.Name}\n" +
				$"{EGTag.SuctionCups.XL()}|{gripperBC.Cup.Name} x {gripperBC.NCups}\n" +
				$"{EGTag.Payload.XL()}|{gripperBC.GetPayload(FX.Settings.Bend.Cell, null)} kg\n" +
				$"{EGTag.Footprint.XL()}|{size}";
			var r = (System.Windows.Controls.StackPanel)tip.Markdown();
			// The thumbnail is rendered at 1.5 times the DPI scale and shown at 160×120; at scale
			// 1 that is 240×180 pixels.
			var scale = BA.DPIScale * 1.5;
			return r.Add(new Image() { Width = 160, Height = 120, Margin = Geo.Thk(4), Stretch = Stretch.Uniform, 
				Source = (gripperBC.RenderThumbnail((int)(160 * scale), (int)(120 * scale), new Viewpoint(-60, 45))).Bitmap });
		}

		void SetGripperPlane(IGripSource gripsrc, E3Plane plane) 
		{
			var curStage = mTech.SimStage;
			var newStage = mTech.SimStage;
			var frame = mTech.Frame.Lie;
			var step = mTech.SimStep;
			var robotpose = step.RobotPose(frame);
			var op = mTech.SimOp;
			var partcs = op.GetPoseSheet(step.BendLie(frame)).WithPartXfm(robotpose.PartXfm);
			// The handle systems of the old and new planes are captured in machine coordinates
			// before the plane changes, for the angle test below.
			var cs1 = gripsrc.GripperPlane.HandleCS * partcs[gripsrc.GripperPlane].XfmToMC;  // using PoseSheet w/o fixtures
			var cs2 = plane.HandleCS * partcs[plane].XfmToMC;
			mCell.DPlan.Pattern = mCell.DPlan.Pattern;  // invalidate fixtures before inval by new plane
			gripsrc.GripperPlane = plane;
			// The frame is kept only if the stage survived the plane change and still has a step
			// in the same phase.
			if (mTech.Stages.Contains(curStage) && newStage.Steps.Any(a => a.Phase == step.Phase))
				mTech.Frame = new SFrame(newStage, step.Phase, frame);
			XPosition = YPosition = 0;

			// Near-parallel normals (|cos| > 0.8) but X axes more than 45° apart turn the gripper
			// by 90°. For example, perpendicular X axes give cos 0, which is below 0.7071.
			if (Abs(cs1.VecZ.CosineTo(cs2.VecZ)) > 0.8 && Abs(cs1.VecX.CosineTo(cs2.VecX)) < 0.7071)  // cos of 45 deg
				Angle += +PI / 2;
			if (gripsrc is BCRegrip br && br.AtStation)
			{
				var ring = br[EBPhase.DepositToPick]?.RobotPose();
				if (ring != null)
				{
					var part = partcs.Bound.Midpoint;
					var tip = ring.TipPt;
					var wrist = ring.WristPt;
					// At a station, if the part centre lies more than 80 farther from the tool tip
					// than from the wrist, the gripper moves to the other side of the sheet.
					if (part.DistTo(tip) > part.DistTo(wrist) + 80)
					{
						GripOtherSide();
						Refresh();
					}
				}
			}

		}

		void SetOnSurface()
		{
			// The picker is created once and tracks the hovered plane. A click stops picking and
			// ignores the plane already in use; the selection is cleared when the stage vanished
			// after the change.
			if (mPicker == null)
				mPicker = new PickAPlane(4376, (ep, em, _) =>
				{
					TargetPlane = ep;
					if (em == EMouse.Click || em == EMouse.DoubleClick)
					{
						StopPicking();
						var stage = mTech.SimStage;
						var gripsrc = GripSrc;
						if (gripsrc.GripperPlane == ep)
							return;
						SetGripperPlane(gripsrc, ep);
						if (mTech.Stages.Contains(stage))
						{
							Refresh();
							return;
						}
						BHub.ClearSelection();
					}
				});
		}

		void ShowLeakyCups()
		{
			// Without a regrip, the first op of the technology is used.
			var op = mRegrip?.Op ?? mTech.Ops[0];
			mGrip.GetLeakyCups(op, (IGripSource)mRegrip ?? mPickup, true,false);
		}

		bool CanAddTurnGripper() => mGrip is BGripperS && Experimental.CanTurnGripper;

		void TurnGripper()
		{
			// An op toggle comes first, then the pickup toggle; only a regrip asks whether to turn
			// before or after, and each choice re-simulates to its own phase.
			if (mOp != null)
			{
				mOp.GripperSTurn = !mOp.GripperSTurn;
				return;
			}
			if (mPickup != null)
			{
				mPickup.AltGripper = !mPickup.AltGripper;
				mTech.SimulateTo(mPickup, EBPhase.PickupLeaveReady);
				return;
			}
			if (mRegrip == null)
				return;
			var choice = UI.PickOne(EGTag.TurnGripperBefore, EGTag.TurnGripperAfter, EGTag.Separator, EGTag.Cancel);
			if (choice == EGTag.Cancel)
				return;
			if (choice == EGTag.TurnGripperBefore)
			{
				mRegrip.AltGripper = !mRegrip.AltGripper;
				mTech.SimulateTo(mRegrip, mRegrip.AtClamping ? EBPhase.ClampLeaveReady : EBPhase.StationLeaveReady);
			}
			else
			{
				mRegrip.AltGripperAfter = !mRegrip.AltGripperAfter;
				mTech.SimulateTo(mRegrip, EBPhase.DepositToPick);
			}
		}

		void TurnOffLeakingCups()
		{
			var op = mRegrip?.Op ?? mTech.Ops[0];
			var leaky = mGrip.GetLeakyCups(op, GripSrc, false, false).Item1;
			var cfg = (BCupGripConfig)GripSrc.GripConfig;
			// Only cups that are leaky and currently 1 become 0; other values stay as they are.
			// cupstate is indexed up to leaky's length, so it must be at least that long.
			var cupstate = cfg.CupState.ToArray();
			for (int i = 0; i < leaky.Length; i++)
				if (leaky[i] && cupstate[i] == 1)
					cupstate[i] = 0;
			GripSrc.GripConfig = cfg.WithCupState(cupstate);
			mCell.Redraw();
		}

		void Configure()
		{
			BHub.Selection = new BFlexiGripper.Proxy(mComponent);
		}

		void CreateGripper()
		{
			var choice = UI.PickOne(EGTag.DesignerAuto, EGTag.DesignerManual, mGrip.HasZipPackage ? EGTag.DesignerEdit : EGTag.None);
			switch (choice)
			{
			case EGTag.DesignerManual: BGripperToolGlob.GripperDesigner(mComponent, false); break;
			case EGTag.DesignerEdit: BGripperToolGlob.GripperDesigner(mComponent, true); break;
			case EGTag.DesignerAuto: GripperTool(); break;
			}
		}

		void GripperTool()
		{
			BHub.Selection = new GripperTool.Proxy(mComponent);
		}
		
		void CopyGripPos()
		{ 
			var regrips = mTech.Stages.After(GripSrc).OfType<BCRegrip>().Where(a => a.GripperPlane == GripSrc.GripperPlane).ToList();
			foreach (BCRegrip regrip in regrips)
			{
				// Each later regrip takes X and Y of the hold origin from the current grip source
				// and keeps its own Z and orientation.
				CoordSystem cs1 = GripSrc.GripperHoldXfm.ToCS();
				CoordSystem cs2 = regrip.GripperHoldXfm.ToCS();
				cs2.Org = Geo.P3(cs1.Org.X, cs1.Org.Y, cs2.Org.Z);
				regrip.GripperHoldXfm = cs2.To();
			}
		}

		void GripOtherSide()
		{ 
			if (!(mTech.SimStage.GetGripSource(EBPhase.End) is BCRegrip regrip))
				return;
			CoordSystem cs = regrip.GripperHoldXfm.ToCS();
			// Moves the origin along Z by the sheet thickness and mirrors Y. For example,
			// thickness 2 shifts the origin 2 along Z.
			cs.Org += cs.VecZ * mTech.Thickness;
			cs.VecY = -cs.VecY;
			regrip.GripperHoldXfm = cs.To();
			if (mTech.SimStage is BCRegrip regripLast)
			{
				// Deposit checks run only when the simulated stage is the cell's last regrip;
				// simulation then re-runs to DepositToPick.
				if (regripLast == mCell.Regrips.Last())
					mCell.SanityCheckDeposits(false);
				mTech.SimulateTo(EBPhase.DepositToPick);
			}
		}
	}
}
