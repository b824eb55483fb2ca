using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux {
/** Glob controlling BendSetup rendering, create, save, and load; Navigate all setups, center setup, edit clamps/mounts, set in MouseOver to show centerline in 2D as setup is zoomed via Center Setup button; Marks, ops belonging to setup, are rendered by BendSetup, but only controls the setup (and mounts, below) */
[Glob(Draw = true)]
class BendSetupGlob : Glob {
	private bool				mShowCenterSetups;
	private readonly BendSetup	mSetup;
	private readonly BendTech	mTech;

// Life
public	BendSetupGlob(BendSetup setup) : base(setup) {
	mTech = (mSetup = setup).Owner;
	}

// UI
public override	void	GetUI(List<GElement> set) {
	// The header shows the setup's 1-based position.
	Header(MiscExtensions.XL(454, mTech.Setups.IndexOf(mSetup) + 1));
	Button(EGTag.SaveSetup,		SaveSetup,		455);
	Button(EGTag.LoadSetup,		LoadSetup,		456);
	if (mTech.Setups.Count > 1) {
		Button(EGTag.MergeSetups, MergeSetups,  457);
		Button(EGTag.Delete,	  DeleteSetup,	774);
		}
	// The Center button appears only when the setup's midpoint is more than 50 from the origin,
	// the grid step.
	if (Math.Abs(mSetup.Bound.Midpoint.X) > 50)
		Button(EGTag.CenterSetup, CenterSetup,	660);
	if (mTech.Setups.Count > 1) {
		Navigate(GNavigate.EDir.Prev, EGTag.Prev, () => NextSetup(-1),	461);
		Navigate(GNavigate.EDir.Next, EGTag.Next, () => NextSetup(1),	462);
		}
	if (!mTech.CanEditClamps)
		Navigate(GNavigate.EDir.Down, EGTag.EditMounts,  EditMounts, 458);
	else
		Navigate(GNavigate.EDir.Down, EGTag.EditClamp, mSetup.ClampProxies.First(), 2010);
	}

// Events
public override	void	OnMouseOverGElem(GElement elem)				{ ShowCenterSetups = elem.Tag == EGTag.CenterSetup; }		// Set even if same, in case something moved them back out of view
public override	void	OnDraw() {
	if (mShowCenterSetups) {
		Lux.Layer = ELayer.Guide;
		double len = mSetup.BMachine.TableLength/2;
		// Pairs of points: a centerline from -len to len, and a 100-long upright tick at each
		// table end. With TableLength 3000, the line runs -1500 to 1500.
		Lux.Draw(EDraw.LineList, Geo.P3(-len, 0, 0, len, 0, 0, -len, -50, 0, -len, 50, 0, len, -50, 0, len, 50, 0));			// Fine as is: min(MTop.X, 0) / max, with -50 from current 50-mm grid
		Lux.Layer = ELayer.Top;
		}
	}


// Implementation
private	void	CenterSetup() {
	mSetup.DoCenter(true);
	mTech.CodeDirty = true;
	}
private	void	LoadSetup() {
	BendAgent.LoadSetup(GlobHost.It, mTech, mSetup);
	BHub.ClearSelection();
	}
private	void	DeleteSetup() {
	var result = MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultNo, 775.XL(), 776.XL(), null);
	if (result != MsgBox.EResult.Yes) return;
	var setups		= mTech.Setups.ToList();
	int iCurrent	= setups.IndexOf(mSetup);
	// The op fallback is the previous setup, or the next one when deleting the first. The Delete
	// button is only offered with more than one setup, so this index exists.
	var setupPrev	= setups[iCurrent > 0 ? iCurrent - 1 : iCurrent + 1];
	setups.RemoveAt(iCurrent);

	foreach (BendOp op in mTech.Ops)
		if (op.Setup == mSetup) {
			bool moved = setups.Any(s => op.TrySetup(s, -1, false, false));		// Assign to new setup if it fits there (only line op from setup drag is setup to current, so it will always fit there; but generally so)
			foreach (BendSetup s in setups)
				if (op.TrySetup(s, -1, true, false)) {
					op.Setup = s;
					moved = true;
					break;
					}
			// Ops that no remaining setup accepts go to the fallback setup with their mapping
			// reset to 0.
			if (!moved) {											// Else move ops to previous setup
				op.Setup		= setupPrev;
				op.SetMappingX(0);
				}
			}
	mTech.CodeDirty = true;
	BHub.ClearSelection();
	}
private	void	EditMounts() {
	if (mSetup.Mounts.Count > 0)
		BHub.Selection = mSetup.Mounts[0];
	}
private	void	MergeSetups() {
	var sOthers = mTech.Setups.ToList();
	sOthers.Remove(mSetup);
	// Merging only runs when there is exactly one other setup.
	if (sOthers.Count != 1)
		return;
	var tooler	= new BendTooler(mTech);
	// The false mode is tried first. If both attempts fail, result comes from the second one.
	var setup	= tooler.TryMergeSetups(mSetup, sOthers[0], false, out EResult result) ?? tooler.TryMergeSetups(mSetup, sOthers[0], true, out result);
	if (setup != null) {
		setup.DoCenter(true);				// Centered, but with zero mapping, not specified
		BHub.Selection		= setup;		// Sim works off ops, not setups, so don't care
		mTech.CodeDirty		= true;
		}
	else
		FX.Out(EOut.Caption|EOut.Log, "{0}: {1}", 173.XL(), result.XL());
	}
private	void	NextSetup(int n) {
	int			iSetup	= mTech.Setups.IndexOf(mSetup);
	// Mod wraps the index, so Prev on the first setup goes to the last one.
	BendSetup	setup	= mTech.Setups.Mod(iSetup + n);
	if (mTech.SimOp?.Setup != setup)
		mTech.SimOp = mTech.Ops.FirstOrDefault(a => a.Setup == setup);
	BHub.Selection = mTech.Setups.Mod(iSetup + n);
	}
private	void	SaveSetup() {
	if (((Tech) mTech).Owner.Info.CannotSave)
		return;
	if (FX.GetSaveFilename(GlobHost.It, FileDialog.EPath.BSetup, out string path, ((Tech) mTech).Owner.DisplayName))
		mSetup.Save(path);
	}
/// <summary>
/// Redraws only on an actual change.
/// </summary>
private bool	ShowCenterSetups	{ set { if (mShowCenterSetups != value) {
												mShowCenterSetups  = value;		// For now, no need for immediate AnnoDX change; Also do only when setup is selected?  Latter
												Redraw(); }
										}
	}
}
}
