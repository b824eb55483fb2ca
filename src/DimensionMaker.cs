/*
 * Base for dimension tools. On each redraw it asks the subclass for a preview via MakeDim(Phase),
 * draws that preview's block entities and puts a cross at each point fixed so far. On completion
 * it builds the dimension for the last phase and adds it to the drawing unless it is null. Boxes 0
 * and 1 hold text that Text joins.
 */
namespace Flux
{
	internal abstract class DimensionMaker : DwgWidget
	{
		private E2Dimension mDim;

		protected abstract E2Dimension MakeDim(int phase);

		public DimensionMaker(Drawing2 dwg, EMode mode, int phases, int prompt, int input) : base(dwg, mode, phases, prompt, input)
		{
			SetInputType(0, EWidgetInput.Text);
			SetInputType(1, EWidgetInput.Text);
			TypingShiftsPhase = false;
			KeyboardMouseTandem = true;
		}

		protected override void Completed()
		{
			mDim = MakeDim(CPhases - 1);
			if (mDim != null)
				Dwg.Entities.Add(mDim);
			mDim = null;
			Snap.RefPoint = Point2.Nil;
		}

		protected override void DrawMore()
		{
			mDim = MakeDim(Phase);
			if (Phase > 0)
				MakeBlip(P0);
			if (Phase > 1)
				MakeBlip(P1);
			if (Phase > 2)
				MakeBlip(P2);
			if (mDim != null)
			{
				foreach (Entity2 ent in mDim.Block.Entities)
					Entity2VM.Make(ent).Draw();
			}
		}

		private void MakeBlip(Point2 pt)
		{
			// Cross arms are laid out in pixels, 15 each way on both diagonals, so the marker size
			// ignores zoom.
			int size = 15;
			Point2 pix = Lux.WorldToPixel(pt);
			Point2 a = pix.RadialMove(size, -Math.PI / 4);
			Point2 b = pix.RadialMove(-size, -Math.PI / 4);
			Lux.DrawPline(Pline.MakeLine(Lux.PixelToWorld(a), Lux.PixelToWorld(b)));
			a = pix.RadialMove(size, Math.PI / 4);
			b = pix.RadialMove(-size, Math.PI / 4);
			Lux.DrawPline(Pline.MakeLine(Lux.PixelToWorld(a), Lux.PixelToWorld(b)));
		}

		protected string Text
		{
			get
			{
				// Boxes "12" and "A" give "12|A"; a blank second box gives just "12".
				if (TArg[1].IsBlank())
					return TArg[0];
				return TArg[0] + "|" + TArg[1];
			}
		}
	}
}
