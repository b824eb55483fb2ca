/*
 * Builds a two-point dimension measured along the direction held in Angle, over three phases: P0,
 * then P1, then text placement at P2. Angle comes from box 2 when typed, from a straight snapped
 * segment clicked with Ctrl or Alt in phase 0, or from the P0-to-P1 direction on a Shift click in
 * phase 1. The picked segment stays highlighted until the dimension completes. In the first two
 * phases a short line rotated by Angle follows the mouse to show the measuring direction.
 */
using System;

namespace Flux
{
	internal abstract class DimLineMaker : DimensionMaker
	{
		protected double Angle;
		protected Point2 PtText;
		private Segment? mSeg;

		protected abstract Point2 DefaultPlacement(bool left);

		public DimLineMaker(Drawing2 dwg, EMode type, int phases, int prompt, int input) : base(dwg, type, phases, prompt, input)
		{
			// Box 2 takes an angle, while the base class makes boxes 0 and 1 text.
			SetInputType(2, EWidgetInput.Angle);
		}

		protected override void Completed()
		{
			base.Completed();
			// Clears the picked segment so the next dimension does not highlight it.
			mSeg = null;
		}

		protected override void DrawMore()
		{
			base.DrawMore();
			if (Phase == 0 || Phase == 1)
			{
				if (mSeg.HasValue)
				{
					Lux.DrawPline(mSeg.Value.ToPline());
				}
				else if (Phase == 0)
				{
					if (UI.CtrlPressed || UI.AltPressed)
					{
						Segment? seg = Snap.Segment;
						if (seg.HasValue && !seg.Value.IsCurved)
							Lux.DrawPline(seg.Value.ToPline());
					}
				}
				int size = 25;
				Point2 pos = GLMouse.Pos2D;
				Point2 pix = GLMouse.Pos;
				// Ends are offset 25 pixels in screen space before converting to world, so the
				// direction marker keeps its on-screen length at any zoom.
				Point2 left = Lux.PixelToWorld(pix.RadialMove(-size, 0));
				Point2 right = Lux.PixelToWorld(pix.RadialMove(size, 0));
				Lux.Layer = ELayer.BendDown;
				Lux.DrawPline(Pline.MakeLine(left.Rotate(pos, Angle), right.Rotate(pos, Angle)));
			}
		}

		protected override E2Dimension MakeDim(int phase)
		{
			if (phase == 2)
			{
				if (P0.EQ(P1) || P0.EQ(P2))
					return null;
				double angle = Angle;
				// ptPerp sits one unit from P0 at right angles to Angle, so the line P0-ptPerp is
				// the base from which distances along Angle are measured.
				Point2 ptPerp = P0.RadialMove(1, angle + Math.PI / 2);
				double offset = P1.DistToLine(P0, ptPerp) / 2;
				bool left = P1.LeftOf(P0, ptPerp);
				if (left)
					angle += Math.PI;
				if (UI.CtrlPressed)
					PtText = DefaultPlacement(left);
				else
					PtText = P2.SnapToLine(P0, ptPerp).RadialMove(offset, angle);
				var dim = new E2Dim2P(P0, P1, PtText, angle, Text);
				dim.SetDwg(Dwg);
				return dim;
			}
			return null;
		}

		protected override void OnMouse(int phase, bool click)
		{
			if (click)
			{
				if (phase == 0)
				{
					if (UI.CtrlPressed || UI.AltPressed)
					{
						mSeg = Snap.Segment;
						if (!mSeg.HasValue || mSeg.Value.IsCurved)
						{
							mSeg = null;
							return;
						}
						RejectClick = true;
						Angle = mSeg.Value.Slope;
						if (UI.AltPressed)
							Angle += Math.PI / 2;
						Set(2, Angle, true);
					}
				}
				if (phase == 1)
				{
					if (UI.CtrlPressed)
						Phase++;
					if (UI.ShiftPressed)
					{
						Set(2, Angle = P0.AngleTo(P1), true);
						mSeg = null;
					}
				}
			}
		}

		protected override void TypedIn(int box, double value)
		{
			if (box == 2)
				Angle = Arg[box];
		}
	}
}
