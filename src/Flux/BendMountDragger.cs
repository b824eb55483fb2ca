using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux {
	// Base:
	//		BendMount[]		mMounts
	//		Point3[]		mOldPt
	// Current:
	//		X-only
	partial class BendMountDragger : BMountDragOpSnap {
		private double			mdxGood;
		private readonly		Point3[]		mOldPts;
		private readonly		BendMountVM[]	mVMs;
		private readonly		DRange[]		mOldSpans;
		private readonly		List<DRange>	mdxBlock;
		private readonly		BendOp[]		mDragOps;
		private readonly		double[]		mOldOpX;

	// Drag
	protected override	void	Action(DragOperation.EAct act) {
		switch (act) {
		// Start
		case DragOperation.EAct.Start:
			mSetup.Owner.Dragging = true;
			break;
		// Cancel / Finish
		case DragOperation.EAct.Cancel or DragOperation.EAct.Finish:
			mSetup.Owner.Dragging = false;
			break;
		}

		// X only
		Point3	oldPt = mOldPts[0];
		BendMount bm = mMounts[0];
		double dMin = 1.5*FX.PickBoxF;
		double cx = oldPt.X + Pt.X - Anchor.X, curX = cx;
		double newCx = double.NaN;

		// Snap to snap points and 50-mm grid effectively from center, which assumes only the origin snap point, but does no harm
		double half = bm.Setup.BMachine.TableLength/2;
		// Pass 0 compares mount centers, pass -1 left ends and pass 1 right ends. For example, i =
		// -1 compares this mount's left end (cx - Length/2) with each other mount's left end.
		foreach (int i in (int[]) [0, -1, 1]) {
			foreach (BendMount one in bm.Setup.Mounts)
				if (!mMounts.Contains(one) && (one.LockedMount is not {} lm || !mMounts.Contains(lm))) {
					double otherOfs = one.MountPt.X + i*one.Length/2;
					double myOfs = cx + i*bm.Length/2;
					double dist = Math.Abs(myOfs - otherOfs);
					// A candidate must be closer than the best one found so far by more than
					// 0.001, so on a tie the earlier pass keeps the snap.
					if (dist < dMin - 0.001) {
						(dMin, newCx, curX) = (dist, otherOfs, otherOfs - i*bm.Length/2);			// dist from left or right endpoint
					}
				}
			// Only j = 0 and j = 50 run. For i = 0 both give the origin. For i = ±1 they give the
			// table end and 50 beyond it. With TableLength 3000 the targets are ±1500 and ±1550.
			for (int j = 0; j <= 50; j += 50) {
				double ofs = (half+j) * i;
				double myOfs = cx + i*bm.Length/2;
				double dist = Math.Abs(myOfs - ofs);
				if (dist < dMin - 0.001) {
					(dMin, newCx, curX) = (dist, ofs, ofs - i*bm.Length/2);			// dist from left or right endpoint
				}
			}
		}

		Point3	newPt = oldPt;
		// With no snap, the center is rounded to whole mm. An odd length is shifted by half a mm
		// so its ends land on whole mm: length 25 centered at 99.5 spans 87 to 112.
		if (newCx.IsNaN()) {
			newPt.X = Math.Round(curX);
			int iLength = (int) (bm.Length + 0.1);
			if ((iLength&1) == 1)
				newPt.X -= 0.5;						// 1/2-mm for odd sizes
		} else
			newPt.X = curX;

		// Finish always applies, even when the point is unchanged, so CodeDirty is set and the
		// final dx is stored.
		if (!bm.MountPt.EQ(newPt) || act == DragOperation.EAct.Finish) {
			double	dx = newPt.X - oldPt.X;
			double	dxBad = dx;

			// Blocked?
			List<DRange> adx = mOldSpans.Select(a => a.Translated(dx)).ToList();
			// If any translated span overlaps a block zone, the mounts stay at the last accepted
			// offset, mdxGood.
			if (adx.Cartesian(mdxBlock, (a, b) => a.Overlaps(b)).Any(a => a))
				dx = mdxGood;

			for (int i = 0; i < mMounts.Length; ++i) {
				mMounts[i].MountPt = mOldPts[i].Move(dx);
				mSetup.AdjustLockedMount(mMounts[i]);
			}
			for (int i = 0; i < mDragOps.Length; ++i) {
				BendOp op = mDragOps[i];
				op.SetMappingX(mOldOpX[i] + dx);
			}

			if (act == DragOperation.EAct.Finish) {
				dxBad = dx;
				mSetup.Owner.CodeDirty = true;
			}
			else if (Experimental.UpdateDuringDrag)
				mSetup.Owner.Redraw();
			// During a drag, DXShadow is the blocked part of the requested offset. On Finish it is
			// zero because dxBad is set to dx.
			mVMs.ForEach(a => a.DXShadow = dxBad - dx);							// Brute-force vertical offset after drag (which is changed after editing), in case clamps are moved by horizontal drag.
			mdxGood = dx;
		}
		XSnap = newCx;

		if (act == DragOperation.EAct.Finish) {
			foreach (BendOp op in mDragOps)				// Horizontal drag only
				if (op.ErrBGStroke || op.ErrBGMissing)	// Need to reposition gauges, as well as other BG errors, which means recompute from scratch
					op.DoPositionGauges(null);
			mVMs.ForEach(a => a.DXShadow = 0);			// Eliminate this artifact when done
			mFinished();
			Undo.Mark(4913.XL());
		}
	}
}
}
