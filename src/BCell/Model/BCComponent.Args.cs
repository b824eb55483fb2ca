using System.Collections.Immutable;

namespace Flux
{
	/// <summary>A component's own settings and its removal.</summary>
	public partial class BCComponent
	{
		/// <summary>The item's settings for this component (see the item's DefaultArgs)</summary>
		public double[] Args
		{
			// A fresh copy of the item's defaults, so editing Args never changes the item's
			// DefaultArgs.
			get => mArgs ??= [.. Item.DefaultArgs];
			set
			{
				mArgs = value;
				// A flexible gripper's cups move to where the new settings put them, then the cup
				// state follows with the pickup's grip configuration.
				if (Item is BFlexiGripper f) { f.UpdateCups(f.CupsAt(value)); BCupGrip.UpdateCups(this, Mech, Owner?.Pickup?.GripConfig, -1); }
				Owner?.CodeDirty();
				PFire(EProp.Shape);
			}
		}
		double[] mArgs;
		/// <summary>The settings made for the old item go: the new one's defaults (a flexible gripper's cups where they put them)</summary>
		protected override void ItemSwapped() { mArgs = null; if (Item is BFlexiGripper f) f.UpdateCups(f.CupsAt(Args)); }

		/// <summary>The cup type on each of a dispenser's 4 arms (names of BSuctionCup.All)</summary>
		public ImmutableArray<string> CupTypes
		{
			// Each arm defaults to the second entry of BSuctionCup.All.
			get => mCupTypes ??= [.. Enumerable.Repeat(BSuctionCup.All[1].Name, 4)];
			set { mCupTypes = value; Owner?.CodeDirty(); }
		}
		ImmutableArray<string>? mCupTypes;

		/// <summary>Takes the component out of its cell (and out of the stages that used it)</summary>
		public void Remove()
		{
			// A component without an owner is in no cell: nothing to take out.
			if (Owner == null) return;
			ForPickup = false;
			ForDeposit = false;
			// The pickup must not keep a removed component as its back light.
			if (Owner.Pickup is { } p && p.BackLight == this) p.BackLight = null;
			Owner.Components.Remove(this);
			PFire(EProp.Components);
		}
	}
}
