namespace Flux
{
	/// <summary>Holds back a bending technology's change notices while several edits are made: the edits in the using
	/// block are validated and each notice held back is sent once, at its end (nested blocks at the outermost end).</summary>
	public sealed class DeferTechNotify : IDisposable
	{
		public DeferTechNotify(BendTech tech)
		{
			mTech = tech;
			tech.NotifyDeferred++;
		}

		public void Dispose()
		{
			if (mTech == null) return;
			if (--mTech.NotifyDeferred == 0)
			{
				var props = mTech.DeferredProps.ToList();
				mTech.DeferredProps.Clear();
				mTech.Validate();
				foreach (var p in props.Distinct().Where(a => a != EProp.Validate)) mTech.PFire(p);
			}
			mTech = null;
		}

		BendTech mTech;
	}

	public partial class BendTech
	{
		/// <summary>Open DeferTechNotify blocks</summary>
		internal int NotifyDeferred { get; set; }
		/// <summary>The notices held back, in the order first sent</summary>
		internal List<EProp> DeferredProps { get; } = [];
	}
}
