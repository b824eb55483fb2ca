using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux {
class BendMountStretcher : BMountDragOpSnap {
	private readonly BendTech				mTech;
	private readonly List<Data>				mData;
	private readonly List<DRange>			mdxBlock;
	private readonly bool					mFixLeft;
	private readonly double[]				mOldPos;

	/// <summary>
	/// nDragEdge &lt; 0 drags the left end; any other value drags the right end.
	/// </summary>
	public BendMountStretcher(BendMount[] bms, Point3 pt, int nDragEdge, Action finished) : base(bms, pt, finished) {
		mData		= bms.Select(a => new Data(a)).ToList();
		mTech		= mSetup.Owner;
		mdxBlock	= mSetup.GetBlockZones(bms);						// List of DRanges as intervals blocked by pieces (or clamps for BendMount)
		mFixLeft	= nDragEdge < 0;									// Fix left u-end, extend right end
		// Holds the dragged end of each mount: the left end when mFixLeft is true, otherwise the
		// right end.
		mOldPos		= bms.Select(a => a.MountPt.X + (mFixLeft?-1:1)*a.Length/2).ToArray();
		}

	// Drag
	protected override	void	Action(DragOperation.EAct act) {
		switch (act) {
		case DragOperation.EAct.Start:
			mTech.Dragging = true;
			break;
		// Cancel and Finish return before snapping and resizing. Cancel puts back the pieces and
		// position saved in Data; Finish recomputes the ACB sensors.
		case DragOperation.EAct.Cancel or DragOperation.EAct.Finish:
			mTech.Dragging = false;
			if (act == DragOperation.EAct.Cancel)
				mData.ForEach(a => a.Restore());
			else {
				mData.ForEach(a => a.SetACB());
				mMounts.Where(a => a.IsBladeWindowTool).ForEach(a => a.LockedMounts.Redraw());
			}
			mTech.CodeDirty = true;
			mFinished();
			return;
		}

		// Snap and compute new _data length
		int				sgn	= mFixLeft ? -1 : 1;				// -1: expand left, 1: right
		BendMount		bm0	= mMounts[0];
		double			dMin = 1.5*FX.PickBoxF;
		double			cx = mOldPos[0] + Pt.X - Anchor.X, curX = cx;
		double			newCx = double.NaN;

		foreach (BendMount one in bm0.Setup.Mounts)											// Snap
			if (!mMounts.Contains(one) && (one.LockedMount is not {} lm || !mMounts.Contains(lm))) {
				// Only the same-side end of each other mount is a snap target, unlike the mover,
				// which also tries centers.
				double otherOfs = one.MountPt.X + sgn*one.Length/2;
				double dist = Math.Abs(cx - otherOfs);										// Snapping to otherOfs given our cx
				if (dist < dMin - 0.001) {
					(dMin, newCx, curX) = (dist, otherOfs, otherOfs);						// dist from left or right endpoint
				}
			}

		// Positive dLength grows the mount. Dragging the left end leftward gives a negative shift,
		// so the sign is flipped.
		double dLength = curX - mOldPos[0];													// Just the translate: difference is doubled length
		if (mFixLeft)
			dLength = -dLength;
		// With Ctrl, both ends move and the center stays put, so the length change is doubled.
		if (UI.CtrlPressed)
			dLength *= 2;

		foreach (Data dob in mData) {
			BendMount	bm				= dob.Mount;
			EMountFlags	mo				= 0;
			if (bm.HasLeftEar)		mo |= EMountFlags.LeftWindow;
			else					mo |= EMountFlags.LeftBlade;
			if (bm.HasRightEar)		mo |= EMountFlags.RightWindow;
			else					mo |= EMountFlags.RightBlade;
			// Length is clamped to at least 25 and rounded to whole mm when composed.
			double			newLength		= Math.Max(dob.Length + dLength, 25);	// Min length
			BendMount?		bmNew			= BendMount.Compose(bm.Tool, bm.Setup, bm, (int) (newLength + 0.5), mo);
			// If compose fails, or the new span is blocked below, this mount keeps its state from
			// the previous event.
			if (bmNew == null)
				continue;

			double			pieceWX			= dob.Position.X;										// Already includes changes from move/re-SC
			// Without Ctrl, the center shifts by half the length change so the fixed end stays
			// put. For example, growing 100 to 120 to the right moves the center +10 and leaves
			// the left end unchanged.
			if (!UI.CtrlPressed) {
				if (!mFixLeft)
					pieceWX += -dob.Length/2 + bmNew.Length/2;
				else
					pieceWX += dob.Length/2 - bmNew.Length/2;
			}

			// Each event builds from the length and position saved in Data at start, not from the
			// previous event, so changes don't accumulate.
			DRange		span		= new(pieceWX - bmNew.Length/2, pieceWX + bmNew.Length/2);
			if (mdxBlock.Any(a => a.Overlaps(span)))											// Don't overlap other things, or _data itself
				continue;

			bm.Pieces	= bmNew.Pieces;
			bm.MountPt	= Geo.P3(pieceWX, dob.Position.Y, dob.Position.Z);						// Fix up MountPt updated by _data change before there ifs above changed pieceWX
			mSetup.AdjustLockedMount(bm);

			if (Experimental.UpdateDuringDrag)
				mTech.Redraw();
		}
		XSnap = newCx;
	}

//--------
// Data class to preserve and restore original clamps if user cancels, more or less allowing general size changes without exploding
// This could be a subst for dbVM in BendResizer, so VMs needn't be created anew for each iteration of size/position changes
// Circa Undo 2.1.59, seems to work fine in under 200-mS; ACB2 is slow, though, but only 4 _data

	private class Data {
		public  readonly		BendMount		Mount;
		public  readonly		double			Length;
		public  readonly		Point3			Position;
		private readonly		BTool.Piece[]	mPieces;
		private readonly		int				mACB;

	// Life
	public	Data(BendMount mount) {
		Mount		= mount;
		mPieces		= mount.Pieces.ToArray();
		Length		= mount.Length;
		Position	= mount.MountPt;
		mACB		= mount.Pieces.Count(a => a.Kind == BTool.EPiece.ACB);
	}

	// Operations
	public	void	SetACB() {					// Set pieces with ACB1/2/3 based on length, restore original count in _data if <=^ than that; Mainly for wider BTools like UACB150/UACB150W
		int			ans	= mACB;					// # of original _data
		// Mounts that started with no ACB pieces are left as they are.
		if (ans <= 0)
			return;
		if (ans > 0) {
			double			length	= Mount.Length;
			BendCAMSettings	cam		= Mount.Setup.Owner.Settings;
			// The sensor count only steps down, from 3 to 2 to 1, by length thresholds. It never
			// exceeds the count saved at start.
			if (ans >= 3 && length < cam.ACB3SensorLength)
				ans = 2;
			if (ans >= 2 && length < cam.ACB2SensorLength)
				ans = 1;
			}
		var				bpsu	= Mount.Resensored(ans, out var locked, null, ans==1);			// Unwindow for UACB
		if (bpsu == null)								// No change (if ACB1, length too small, etc.); or error
			return;
		Mount.Pieces = bpsu;
		if (Mount.Tool.TopValency.IsBlade())			// This works: [2025-08-21] Moved down from above: if ans == 1 && TV is normal blade, indeed fill window; if window tool, fill gap
			Mount.Setup.AdjustLockedMount(Mount);		// Even fixes d328 after user reduction from 2 ACB2s down to 1 ACB1
		// Locked mounts get the pieces that Resensored returned for them.
		foreach (KeyValuePair<BendMount, List<BTool.Piece>> pair in locked)
			pair.Key.Pieces = pair.Value;
	}
	/// <summary>
	/// Copies the saved array into a new list, so the snapshot is not shared with the mount.
	/// </summary>
	public	void			Restore()			{ Mount.Pieces	= mPieces.ToList();
												  Mount.MountPt	= Position; }
	}
//--------
}
}
