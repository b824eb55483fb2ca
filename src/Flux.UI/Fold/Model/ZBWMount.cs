namespace Flux
{
	/// <summary>A ZBW blade as set up on a carrier for one or more folds: the blade's name, the carrier (Kind, see
	/// FZBWCarrier) and the stretches the blade's pieces cover, measured from the mount's left end (mm).</summary>
	public class ZBWMount
	{
		public ZBWMount(FoldTech tech, string blade, int kind, IEnumerable<DRange> spans)
		{
			Tech = tech;
			Blade = blade;
			Kind = kind;
			Spans = spans.OrderBy(a => a.Min).ToArray();
		}

		public FoldTech Tech { get; }
		public string Blade { get; }

		/// <summary>The blade's tool (null if its tool file is missing)</summary>
		public ZBWBlade Tool => ZBWBlade.Get(Blade);

		/// <summary>The carrier the blade is on</summary>
		public int Kind { get; }
		public bool IsLeft => Kind % 2 == 0;

		public DRange[] Spans { get; }

		/// <summary>From the mount's left end to the end of its last piece</summary>
		public double Length => Spans.Length == 0 ? 0 : Spans[^1].Max;
	}
}
