namespace Flux
{
	/// <summary>A surface of a backgauge finger the sheet's edge can lie against. A finger is a staircase of surfaces
	/// bottom up, each StepDepth farther back and StepHeight higher than the one below; the finger's place (BGPos.Vec) is
	/// the middle of the bottom edge of its lowest surface. Cen is the middle of this surface's bottom edge from there,
	/// DX its width along the table, DZ its height.</summary>
	public sealed class BGSurfDef(int nbg, int n, string name)
	{
		public const double Width = 30, StepHeight = 10, StepDepth = 15;

		public int		NBG		=> nbg;
		public int		N		=> n;
		public string	Name	=> name;
		public Point3	Cen		=> new(0, n * StepDepth, n * StepHeight);
		public double	DX		=> Width;
		public double	DZ		=> StepHeight;

		/// <summary>The finger's place that brings this surface to the point p (an edge of the sheet at the die top)</summary>
		public Vector3	PlaceFor(Point3 p) => (Vector3)p - (Vector3)Cen;

		/// <summary>The surface as a thin box (from the finger's place)</summary>
		public Collider	Collider => new(BendGeometry.Box(new Bound3(Cen.X - DX / 2, Cen.Y, Cen.Z, Cen.X + DX / 2, Cen.Y + 1, Cen.Z + DZ)));

		public override string ToString() => name;
	}
}
