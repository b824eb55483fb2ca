/*
 * Part editor agent for transfer tech. Activation builds a scene from the cell bound with Z capped
 * at 1000, restores the saved view or zooms to 1.5, and subscribes to tech and cell property
 * changes and left clicks. Deactivation saves the view state and undoes all of this. Two modes
 * exclude each other: sequencing, where clicks on components add positions, and cell editing. Each
 * mode's command switches the other one off. OnTechPropChanged keeps the command bar, the editor
 * and the navigator in step with the tech.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
namespace Flux;

class TransferAgent : PartEditAgent {
	TransferTech mTech;
	TransferCell mCell;

	public TransferAgent(PartEditor editor) : base(editor) {
		mCell = (mTech = mPart.TransferTech).Cell;
	}

	public void SwitchMachine() {
		TransferCell[] cells = TransferCell.All;
		// A choice is offered only when there is more than one cell, and only a valid index naming
		// a different cell is applied.
		if (cells.Length > 1) {
			int newIdx = UI.PickOne(cells.Select(a => a.Name), cells.IndexOf(mTech.Cell), true);
			if (newIdx.Between(0, cells.Length) && mTech.Cell != cells[newIdx]) {
				// The skin is cleared while the cell is swapped and both modes are turned off; the
				// new cell name is noted as the recent one.
				mEditor.Skin = EPartView.None;
				mCell.Editing = false;
				mTech.Sequencing = false;
				mTech.Cell = cells[newIdx];
				mEditor.Skin = EPartView.TransferMachine;
				FX.Notes.Set("RecentCell", mTech.Cell.Name);
			}
		}
	}

	public override void Activate(bool active) {
		base.Activate(active);
		if (active) {
			SetCmds();
			VModel vm = MakeWrapperVM(new TransferTechVM(mTech));
			Bound3 bound = mTech.Cell.Bound;
			bound.ZMax = 1000;
			mScene = new Scene(vm, bound);
			TransferAgentState state = (TransferAgentState)mTech.AgentState;
			if (state != null) {
				// The saved view is not applied while testing.
				if (!BA.Testing) {
					state.ApplyTo(mScene);
				}
			} else {
				mScene.ZoomFactor = 1.5;
			}
			Lux.UIScene = mScene;
			mTech.PWatch(OnTechPropChanged);
			mTech.Cell.PWatch(OnTechPropChanged);
			GLMouse.Register(OnMouse, EMouse.Left);
			// A tech with no positions starts in sequencing mode.
			if (mTech.Positions.Count == 0) {
				HandleCmd(ECmd.TransferSequence, null);
			}
			mCell.MarkInUse(mTech);
			ShowNavigator();
		} else {
			mTech.AgentState = new TransferAgentState(mScene, mTech);
			mTech.PUnwatch(OnTechPropChanged);
			mTech.Cell.PUnwatch(OnTechPropChanged);
			mTech.Sequencing = false;
			GLMouse.Unregister(OnMouse);
			Navigator.Display(null);
			mScene = null;
		}
	}

	void OnMouse(EMouse act) {
		// Clicks are ignored unless sequencing is on and the cell is not being edited.
		if (!mTech.Sequencing || mCell.Editing) {
			return;
		}
		object comp = (Lux.Pick()?.VModel.Obj as Mechanism)?.SelectionProxy;
		TTComponent tt = comp as TTComponent;
		string sla = null;
		// The proxy is either a component or an array of a component and a string, which is passed
		// to AddSequence.
		if (comp is object[] arr) {
			tt = arr[0] as TTComponent;
			sla = arr[1] as string;
		}
		if (tt != null) {
			mTech.AddSequence(tt, sla);
		}
	}

	public override bool HandleCmd(ECmd cmd, object[] data) {
		switch (cmd) {
			case ECmd.TransferSequence: {
				mCell.Editing = false;
				mTech.Sequencing = !mTech.Sequencing;
				CmdBar.SelectedCmd = mTech.Sequencing ? ECmd.TransferSequence : ECmd.None;
				if (mTech.Sequencing) {
					FX.Out(EOut.Success, 4448.XL());
				} else {
					FX.Out(EOut.Normal, 4543.XL());
				}
				mCell.MarkInUse(mTech);
				break;
			} case ECmd.TransferSetup: {
				mTech.Sequencing = false;
				mCell.Editing = !mCell.Editing;
				if (mCell.Editing) {
					// Entering setup resets the sequence.
					mTech.ResetSequence();
				}
				CmdBar.SelectedCmd = mCell.Editing ? ECmd.TransferSetup : ECmd.None;
				mCell.MarkInUse(mTech);
				break;
			} case ECmd.Settings: {
				using CmdBarMode _ = new CmdBarMode(cmd);
				List<EGTag> opts = new List<EGTag> { EGTag.PartSettings, EGTag.AppSettings, EGTag.Separator, EGTag.Cancel };
				EGTag selected = UI.PickOne(opts.ToArray());
				switch (selected) {
					case EGTag.PartSettings: {
						using PropMemo _2 = new PropMemo(CmdBar.It, "SelectedCmd", cmd);
						// The settings editor opens at the fold page if the part has fold tech,
						// otherwise at the bend page.
						Type startAt = mPart.FoldTech != null ? typeof(FoldCAMSettings) : typeof(BendCAMSettings);
						SheafEdit edit = new SheafEdit(mPart.Settings, 799, mPart.DisplayName, null, SheafEdit.ESpActions.None) {
							StartAt = startAt
						};
						edit.Run();
						if (edit.Modified) {
							mTech.CodeDirty = true;
						}
						break;
					} case EGTag.AppSettings: {
						return false;
					} case EGTag.Cancel: {
						return true;
					}
				}
				break;
			} case ECmd.GenerateCode: {
				mTech.GenerateCode();
				break;
			} case ECmd.ViewCode: {
				mTech.GenerateCode();
				break;
			} default: {
				return base.HandleCmd(cmd, data);
			}
		}
		// Cases that end in break report true; app settings return false for the caller.
		return true;
	}

	void OnTechPropChanged(object sender, EProp prop) {
		if (prop == EProp.CodeDirty) {
			SetCmds();
		}
		if (prop == EProp.Positions) {
			mEditor.PFire(EProp.AgentChanged);
		}
		if (prop == EProp.Seq) {
			ShowNavigator();
		}
	}

	void ShowNavigator() {
		BA.Post(() => {
			// Posted, so it runs later; the navigator is shown only with more than one position
			// and outside sequencing.
			Navigator.Display(mTech.Positions.Count > 1 && !mTech.Sequencing ? mTech : null);
		});
	}

	void SetCmds() {
		CmdBar.SetCmds(ECmd.View, ECmd.Separator, ECmd.TransferSetup, ECmd.TransferSequence, ECmd.SeqRobot, ECmd.Settings,
			mTech.CodeDirty ? ECmd.GenerateCode : ECmd.ViewCode, ECmd.Separator, ECmd.Snapshot, ECmd.DisplaySettings);
	}
}
