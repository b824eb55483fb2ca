namespace Flux
{
	/// <summary>A regrip station: jaws the robot lays the part in to grip it anew. Pos: its centre in the cell; Travel:
	/// how far along the brake (X) the part may lie from the centre; Opening: the widths of part its jaws close on.</summary>
	public sealed class BRegripStn
	{
		public BRegripStn(string name, Point3 pos, DRange travel, DRange opening)
		{
			Name	= name;
			Pos		= pos;
			Travel	= travel;
			Opening	= opening;
		}

		public string	Name	{ get; }
		public Point3	Pos		{ get; set; }
		public DRange	Travel	{ get; }
		public DRange	Opening	{ get; }

		/// <summary>The station's item (the station is its own item and placement, as a component's Item is for others)</summary>
		public object	Item	=> this;
		/// <summary>The height of the jaws' top with the station placed at: the part lies there (its Pos is the jaws' top)</summary>
		public double GetZTop(BRegripStn at) => at.Pos.Z;

		/// <summary>The station for a regrip: of those whose jaws close on the part's width across the hold, the one
		/// nearest to where the robot's sled stands (the least rail travel); null if none fits</summary>
		public static BRegripStn Choose(IEnumerable<BRegripStn> stations, double partWidth, double sledX)
			=> stations.Where(a => a.Opening.Contains(partWidth)).OrderBy(a => Math.Abs(a.Pos.X - sledX)).FirstOrDefault();

		/// <summary>Selecting the cell's regrip stations</summary>
		public sealed record Proxy(BCellTech Cell);

		public override string ToString() => Name;
	}
}
