namespace Flux
{
	public partial class FoldSection
	{
		/// <summary>How far the side is shifted along the blade (x on the machine, mm) from its middle at x = 0</summary>
		public double CenterX
		{
			get => mCenterX;
			set { mCenterX = value; FTech.CodeDirty = true; }
		}
		double mCenterX;

		/// <summary>Centres the side on the jaw of its first fold (the middle of the jaw's left and right packs, which
		/// meet at x = 0); redraw shows the change</summary>
		public void TryAdjustCenterX(bool redraw = true)
		{
			var op = Ops.FirstOrDefault(a => !a.IsSkipped && !a.UsesENWTool);
			if (op == null) return;
			JawMinder.GetJawLandRSizes(op.JawComposition, out int l, out int r);
			CenterX = (r - l) / 2.0;
			if (redraw) FTech.Redraw(full: true);
		}
	}
}
