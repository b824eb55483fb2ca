namespace Flux
{
	/// <summary>The outline of the cups a setting switches on.</summary>
	public partial class BCupGripConfig
	{
		/// <summary>The gripper the setting is for (its cups' places; null: read from a file, the gripper of the name
		/// it was saved for among those a cell can take)</summary>
		public BCupGrip Gripper { get; init; }

		/// <summary>The box of the rims of the cups switched on, in the gripper's tip frame (the gripper's footprint when
		/// no cup is on; empty when the gripper is not known)</summary>
		public Bound2 FPBound
		{
			get
			{
				var g = Gripper ?? new BCellComputer(null).GetGrippers().OfType<BCupGrip>().FirstOrDefault(a => a.Name == GripperName);
				if (g == null) return Bound2.Empty;
				var b = Bound2.Empty;
				for (int i = 0; i < g.NCups; i++)
				{
					if (CupState is { } st && i < st.Length && st[i] == 0) continue;
					var cup = CupType is { } types && i < types.Length ? BSuctionCup.SafeGet(types[i])
						: BSuctionCup.All[Math.Clamp(g.Cups[i].Type, 0, BSuctionCup.All.Count - 1)];
					double r = cup.Diameter / 2;
					var c = g.Cups[i].Pos;
					b.Union(new Point2(c.X - r, c.Y - r));
					b.Union(new Point2(c.X + r, c.Y + r));
				}
				return b.IsEmpty ? g.FPBound : b;
			}
		}
	}
}
