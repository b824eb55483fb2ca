/*
 * Base for tools that build one polyline. Each redraw previews MakePline(Phase). Completion reuses
 * that preview only when Phase is 0 and a preview exists; otherwise it builds the polyline for the
 * last phase.
 */
namespace Flux
{
	internal abstract class OnePlineMaker : DwgWidget
	{
		private Pline mPline;

		protected abstract Pline MakePline(int phase);

		public OnePlineMaker(Drawing2 dwg, EMode mode, int phases, int prompt, int input) : base(dwg, mode, phases, prompt, input)
		{
		}

		protected override void Completed()
		{
			if (Phase != 0 || mPline == null)
				mPline = MakePline(CPhases - 1);
			if (mPline != null)
			{
				// The polyline is added only when it is open with a nonzero perimeter, or has a
				// nonzero area, so degenerate shapes are dropped.
				if ((mPline.IsOpen && !mPline.Perimeter.IsZero()) || !mPline.Area.IsZero())
					Dwg.Add(mPline);
			}
			mPline = null;
			Snap.RefPoint = Point2.Nil;
		}

		protected sealed override void DrawMore()
		{
			mPline = MakePline(Phase);
			if (mPline != null)
				Lux.DrawPline(mPline);
		}
	}
}
