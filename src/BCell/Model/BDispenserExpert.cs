namespace Flux
{
	/// <summary>Sets up the pickup from a dispenser: where the blank is presented on it.</summary>
	public partial class BDispenserExpert(BCellTech cell)
	{
		public BCellTech Cell { get; } = cell;

		/// <summary>Lays the blank afresh in the middle of the dispenser's top (keeping its heading) and rebuilds the
		/// pickup; resetRecogs: the features found in the pictures are dropped, to be found again</summary>
		public void Recompute(bool resetRecogs)
		{
			var p = Cell.Pickup;
			if (p?.Shelf?.Item is not BDispenser disp || BCellUtil.Outline(Cell.Tech) is not { } outline) return;
			var s = disp.Size;
			var mid = outline.Bound.Midpoint;
			var now = (Point2)((Point3)mid * p.PartRestXfm);
			p.PartRestXfm *= Matrix3.Translation(new Vector3(s.X / 2 - now.X, s.Y / 2 - now.Y, 0));
			if (resetRecogs) Cell.Recogs = Cell.Recogs.Clear();
			p.Dirty();
		}
	}
}
