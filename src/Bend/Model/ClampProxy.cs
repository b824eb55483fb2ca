namespace Flux
{
	/// <summary>A clamp of a setup, as the view selects it.</summary>
	public sealed partial class ClampProxy(BendSetup setup, int id)
	{
		public BendSetup	Setup	=> setup;
		public int			Id		=> id;

		public override bool Equals(object obj) => obj is ClampProxy c && c.Setup == setup && c.Id == id;
		public override int GetHashCode() => HashCode.Combine(setup, id);
	}

	public partial class BendSetup
	{
		/// <summary>The clamps the setup places on the beam (the brake's)</summary>
		public int ClampCount => ClampPos.Length;
		public List<ClampProxy> ClampProxies => Enumerable.Range(0, ClampCount).Select(i => new ClampProxy(this, i)).ToList();
	}
}
