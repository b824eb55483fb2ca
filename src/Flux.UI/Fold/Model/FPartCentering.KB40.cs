namespace Flux
{
	public partial class FPartCentering
	{
		/// <summary>The stack of the technology's part on its KB40 pallet (the one selected, else the first; null without a KB40)</summary>
		KB40Pallet.Data CurrentStack => mTech.QPallet is { } p && p.Parts.Count > 0 ? p.Parts[p.SelPart >= 0 && p.SelPart < p.Parts.Count ? p.SelPart : 0] : null;

		/// <summary>Another stack of the part lying at the turn theta, centred so and turned over or not (null if none)</summary>
		public KB40Pallet.Data FindStack(double theta, ELoadMode mode, bool flipped)
		{
			var cur = CurrentStack;
			var want = mode == ELoadMode.WorkSurface ? KB40Pallet.Data.ECenterMode.Center : KB40Pallet.Data.ECenterMode.Corner;
			return mTech.QPallet?.Parts.FirstOrDefault(a => a != cur && a.PartFile == cur?.PartFile && a.IsFlipped == flipped && a.CenteringMode == want
														   && Math.Abs(Geo.NormalizeAngle(a.StackTheta - theta)) < 1e-6);
		}

		/// <summary>Writes the loading chosen (turn, centring, turned over) into the part's stack</summary>
		public void UpdateKB40Stack()
		{
			if (CurrentStack is not { } d) return;
			d.StackTheta = KB40StackTheta;
			d.IsFlipped = KB40Flipped;
			d.CenteringMode = KB40LoadMode == ELoadMode.WorkSurface ? KB40Pallet.Data.ECenterMode.Center : KB40Pallet.Data.ECenterMode.Corner;
			d.State = d.Check();
		}

		/// <summary>Loads the part from a stack at the turn theta: a stack of the part lying so lends its head
		/// settings, and the part's stack is turned to match</summary>
		public void SwitchToKB40StackTheta(double theta, ELoadMode mode, bool flipped)
		{
			var similar = FindStack(theta, mode, flipped);
			(KB40StackTheta, KB40LoadMode, KB40Flipped) = (Geo.NormalizeAngle(theta), mode, flipped);
			UpdateKB40Stack();
			CurrentStack?.CopyHeadSettingsFrom(similar);
			mTech.CodeDirty = true;
		}
	}
}
