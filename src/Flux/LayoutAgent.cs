/*
 * Runs the editing session for one sheet layout. Activate builds a scene around a LayoutShellVM
 * sized to the sheet, restores any saved view state and hooks the cut navigator, the empty-click
 * handler and Layout.Current. Deactivate unhooks these and stores the scene state on the layout
 * for the next Activate. GetCmds fills the command bar, and HandleCmd runs those commands;
 * mMeasure keeps the measure overlay alive between toggles. The class also serves as filter and
 * listener for SheafEdit dialogs, deciding which settings and subtrees are shown and refreshing
 * the UI after some edits.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
namespace Flux;

class LayoutAgent : ISheafEditFilter, ISheafEditListener {
	Layout mLayout;
	/// <summary>
	/// Non-null only while measure mode is on; ECmd.Measure toggles it, and Escape or Deactivate
	/// clears it.
	/// </summary>
	Measure2D mMeasure;

	public LayoutAgent(Layout lay) => mLayout = lay;

	public Layout Layout { get => mLayout; }

	public Scene Activate(Func<VModel, VModel> makeWrapperVM, Layout lay) {
		// A null lay keeps the layout from the constructor or from the last activation.
		mLayout = lay ?? mLayout;
		Size2 sheetSize = mLayout.SheetSize;
		Bound2 bound = new(0, 0, sheetSize.X, sheetSize.Y);
		LayoutShellVM vm = new(mLayout);
		// If makeWrapperVM is null or returns null, the shell VM is used directly; picking always
		// goes to the inner shell VM.
		VModel wrapperVM = makeWrapperVM?.Invoke(vm) ?? vm;
		// The sheet bound is grown by a twentieth of its diagonal, e.g. a 3000 x 1500 sheet has a
		// diagonal of about 3354, so the grow amount is about 168.
		Scene scene = new(wrapperVM, bound.InflatedL(bound.Diagonal/20)) {
			Picker2D = vm.Pick
		};
		// The state was stored by Deactivate; on a first activation it is null and the scene keeps
		// its default view.
		AgentState agentState = (AgentState)mLayout.AgentState;
		if (agentState != null) {
			agentState.ApplyTo(scene);
		}
		CutNavigator.Display(mLayout).VModel = vm;
		BHub.ClickOnEmptySpace = vm.OnEmptyClick;
		Layout.Current = mLayout;   // kludge!?
		return scene;
	}

	public void Deactivate(Scene scene) {
		CutNavigator.Display(null);
		mMeasure?.Detach();
		mMeasure = null;
		BHub.ClickOnEmptySpace = null;
		if (scene != null) {
			// View state is kept only when a scene is passed in.
			mLayout.AgentState = new AgentState(scene);
		}
		Layout.Current = null;  // kludge!?
	}

	public ECmd[] GetCmds() {
		// One slot shows GenerateCode while the code is dirty and ViewCode otherwise; the tech
		// slot comes from GetTechCmd.
		ECmd[] cmds = new ECmd[] { ECmd.ZoomAll, ECmd.Measure, ECmd.Recompute, ECmd.Settings,
			mLayout.CodeDirty ? ECmd.GenerateCode : ECmd.ViewCode, ECmd.Separator, GetTechCmd(), ECmd.Surface };
		return cmds;
	}

	public ECmd GetTechCmd() {
		ECmd cmd = ECmd.LaserDatabase;
		// CheckProblems needs a machine with both a punch and a cut unit; any other machine gets
		// LaserDatabase.
		if (mLayout.Config.Machine.Punch != null && mLayout.Config.Machine.Cut != null) {
			cmd = ECmd.CheckProblems;
		}
		return cmd;
	}

	public bool HandleCmd(ECmd cmd, object[] a) {
		// The navigator collapses before every command, including the ones this method does not
		// handle.
		CutNavigator.Collapse();
		switch (cmd) {
			case ECmd.GenerateCode:
			case ECmd.ViewCode: {
				// The sequence is computed first, so the warnings and outputs below are based on a
				// current sequence.
				if (!Layout.IsSequenceReady) {
					using (new Hourglass()) {
						Layout.ComputeSequenceNow();
					}
				}
				ECutStatus stat = Layout.GetWarnings();
				// The dialog appears only when there are warnings; outputs are generated if there
				// are none or the user answers Yes.
				if (stat == ECutStatus.None || MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultYes,
				6291.XL(), 6292.XL(stat.ToS())) == MsgBox.EResult.Yes) {
					using (new Hourglass()) {
						Layout.GenAllOutputs();
					}
					// Only the first Code output is opened, and only if its generation succeeded.
					ProgOutput po = Layout.Outputs.FirstOrDefault(a => a.Kind == ProgOutput.EKind.Code);
					if (po != null && po.Status == ProgOutput.EStatus.Success) {
						Hub.Edit(po);
					}
				}
				break;
			} case ECmd.Recompute: {
				using CmdBarMode _ = new CmdBarMode(cmd);
				EGTag t = UI.PickOne(new EGTag[] { EGTag.RecomputeCutSequence, EGTag.RecomputeRouting, EGTag.Separator, EGTag.Cancel });
				switch (t) {
					case EGTag.RecomputeCutSequence:
						mLayout.SequenceDirty();
						break;
					case EGTag.RecomputeRouting:
						mLayout.RoutingDirty();
						break;
					// Cancel returns before anything is recomputed.
					case EGTag.Cancel:
						return true;
				}
				using (new Hourglass()) {
					mLayout.ComputeSequenceNow();
				}
				return true;
			} case ECmd.LaserDatabase: {
				using PropMemo _ = new PropMemo(CmdBar.It, "SelectedCmd", cmd);
				// The editor opens only when the machine has a cut unit; the command counts as
				// handled either way.
				if (mLayout.Config.Machine.Cut != null) {
					BA.RunDialog(new LaserDBEditor(mLayout.Config));
				}
				return true;
			} case ECmd.DisplaySettings: {
				using PropMemo _2 = new PropMemo(CmdBar.It, "SelectedCmd", cmd);
				new SheafEdit(mLayout.DisplaySettings, 6004, null, null, SheafEdit.ESpActions.None).Run();
				break;
			} case ECmd.Surface: {
				mLayout.DisplaySettings.ShowSequenceLines = !mLayout.DisplaySettings.ShowSequenceLines;
				break;
			} case ECmd.SelectAll: {
				BHub.Selection = mLayout.Children.ToArray();
				break;
			} case ECmd.Measure: {
				// The measure drawing holds each placement's plines and the snap plines of all its
				// cut steps, placed by the placement transform, plus a sheet with its outline, its
				// margin rectangle and the layout's own plines.
				if (mMeasure == null) {
					BHub.Selection = null;
					CompositeDrawing dwg = new CompositeDrawing();
					foreach (FlatArranger.Placement child in mLayout.Children) {
						Drawing2 kid = new Drawing2();
						foreach (Pline p in child.Tech.Plines) {
							kid.Entities.Add(new E2Pline(p));
						}
						foreach (CutStep cs in child.Tech.AllSteps) {
							foreach (Pline p in cs.GetSpSnapPlines()) {
								kid.Entities.Add(new E2Pline(p.Clone()));
							}
						}
						dwg.Add(kid, child.Xfm);
					}
					Drawing2 sheet = new Drawing2();
					Size2 sheetSize = mLayout.SheetSize;
					Margin2 margin = mLayout.SheetMargin;
					sheet.Entities.Add(new E2Pline(Pline.MakeRectangle(0, 0, sheetSize.X, sheetSize.Y)));
					// The inner rectangle runs from the margins, e.g. a 3000 x 1500 sheet with
					// margins of 10 gives (10,10)-(2990,1490).
					sheet.Entities.Add(new E2Pline(Pline.MakeRectangle(margin.Left, margin.Bottom, sheetSize.X-margin.Right, sheetSize.Y-margin.Top)));
					foreach (E2Pline e2 in mLayout.Dwg.E2Plines) {
						sheet.Add(e2.Pline.Clone());
					}
					dwg.Add(sheet);
					mMeasure = new Measure2D(dwg);
					CmdBar.SelectedCmd = ECmd.Measure;
				} else {
					mMeasure.Detach();
					mMeasure = null;
					CmdBar.SelectedCmd = ECmd.None;
				}
				break;
			}
			case ECmd.Settings: {
				using CmdBarMode _ = new CmdBarMode(cmd);
				EGTag t = UI.PickOne(new EGTag[] { EGTag.LayoutSettings, EGTag.MCSettings, EGTag.AppSettings, EGTag.Separator, EGTag.Cancel });
				// The selection is cleared for any choice except Cancel.
				if (t != EGTag.Cancel) {
					BHub.Selection = null;
				}
				switch (t) {
					case EGTag.LayoutSettings: {
						using PropMemo _2 = new PropMemo(CmdBar.It, "SelectedCmd", cmd);
						// Passing this makes the dialog use GetState, IsSubtreeValid and
						// GetValues; any change marks the code dirty.
						SheafEdit edit = new SheafEdit(new LayoutPresentationSettings(mLayout), 6006, mLayout.Name, this, SheafEdit.ESpActions.Profiles);
						edit.Run();
						if (edit.Modified) {
							mLayout.CodeDirty = true;
						}
						return true;
					} case EGTag.MCSettings: {
						using PropMemo _2 = new PropMemo(CmdBar.It, "SelectedCmd", cmd);
						CutMachine mach = mLayout.Config.Machine;
						SheafEdit edit = new SheafEdit(mach.FullSettings, 798, mach.Name, mach, SheafEdit.ESpActions.RestoreMachineDefaults);
						edit.Run();
						if (edit.Modified) {
							// Changed machine settings are written to that machine's settings file
							// before the config change is announced.
							using (Stream stm = BA.OpenWrite("mc:" + mach.Id + "/settings.curl")) {
								using StreamWriter sw = new StreamWriter(stm);
								mach.FullSettings.Save(sw, true);
							}
							Hub.ConfigChanged();
						}
						return true;
					} case EGTag.AppSettings: {
						// False leaves app settings to the caller.
						return false;
					} case EGTag.Cancel: {
						return true;
					}
				}
				break;
			}
		}
		// Cases that end in break, and unlisted commands, report false.
		return false;
	}

	/// <summary>Select all picks every placement; other edit commands are not the layout's</summary>
	public bool HandleEditCmd(EEditCmd cmd, bool execute) {
		if (cmd != EEditCmd.SelectAll) return false;
		if (execute) HandleCmd(ECmd.SelectAll, null);
		return true;
	}

	public bool HandleKey(System.Windows.Input.Key key) {
		if (key == System.Windows.Input.Key.Escape) {
			// Escape leaves measure mode by running the same toggle; otherwise the key is not
			// consumed.
			if (mMeasure != null) {
				HandleCmd(ECmd.Measure, null);
				return true;
			}
		}
		return false;
	}

	public Sheaf.EState GetState(SH sh) {
		switch (sh) {
			case SH.Interleave: {
				// Interleave appears only for part-wise sequencing with a pre-pierce laser
				// process.
				if (mLayout.IsPartWiseSequencing && mLayout.SettingsLaserSeq.LaserProcessSeq.HasPrePierce()) {
					return Sheaf.EState.Normal;
				}
				return Sheaf.EState.Hidden;
			}
			case SH.AvoidLeft: {
				if (mLayout.SettingsLaserSeq.RouteAroundHoles) {
					return Sheaf.EState.Normal;
				}
				return Sheaf.EState.Hidden;
			}
			case SH.TipMaxSpeed:
			case SH.TipLandingSpeed: {
				return Sheaf.EState.Normal;
			}
			case SH.VapAssistPressure:
			case SH.ScanVapCutSpeed:
			case SH.RouteVapCutSpeed: {
				// These are hidden when there is no laser page or it lacks vaporization support.
				if (!(mLayout.Config.LaserPage?.SupportsVaporization ?? false)) {
					return Sheaf.EState.Hidden;
				}
				return Sheaf.EState.Normal;
			}
			default: {
				// Any setting not listed here takes its state from the machine.
				return mLayout.Config.Machine.GetState(sh);
			}
		}
	}

	public bool IsSubtreeValid(string path) {
		// Laser subtrees need a cut unit and punch subtrees a punch unit; .Cut.View is always
		// excluded.
		if (path.StartsWith(".Cut.")) {
			if (mLayout.Config.Machine.Cut == null && path.StartsWith(".Cut.Laser")) {
				return false;
			}
			if (mLayout.Config.Machine.Punch == null && path.StartsWith(".Cut.Punch")) {
				return false;
			}
			if (path == ".Cut.View") {
				return false;
			}
			return true;
		}
		if (path == ".Layout.Sheet") {
			return false;
		}
		if (path == ".Layout.Repo") {
			// Repositioning settings appear only if the table can reposition.
			return mLayout.Config.Machine.Table.CanReposition;
		}
		return true;
	}

	public string GetName(SH sh) => null;

	public bool GetRange(SH sh, ref double min, ref double max) => false;

	public List<object> GetValues(SH sh) {
		// Without an unloader, sheet loading is limited to Profile and Manual; all other settings
		// get null.
		if (sh == SH.SheetLoad && mLayout.Config.Machine.Unloader == null) {
			return new List<object> { Sheaf.ESheetLoad.Profile, Sheaf.ESheetLoad.Manual };
		}
		return null;
	}

	public void OnSheafModified(SH sh) {
		// Only these three settings trigger a full settings UI refresh.
		if (sh is SH.DowelRadiusGeom or SH.DowelRadiusSweep or SH.AppLanguage) {
			Hub.RefreshSheafUI();
		}
	}

	void ShowRelated() {
		List<EGTag> options = new List<EGTag>();
		// The laser database option is offered only when the machine has a cut unit.
		if (mLayout.Config.Machine.Cut != null) {
			options.Add(EGTag.EditLaserDB);
		}
		options.AddM(new EGTag[] { EGTag.Separator, EGTag.Cancel });
		EGTag selected = UI.PickOne(options.ToArray());
		if (selected == EGTag.EditLaserDB) {
			BA.RunDialog(new LaserDBEditor(mLayout.Config));
		}
	}
}
