namespace Flux
{
	/// <summary>A vacuum gripper: cups at points of its frame (the tip frame; Z points into the part), each of a
	/// type, in groups switched together. A cup holds only when it lies wholly on the part: inside its outline and
	/// clear of its holes (CupsOnPart); the payload sums the cups that hold.</summary>
	public partial class BCupGrip : BGripper
	{
		/// <summary>A cup: its centre in the gripper's frame, type (index into BSuctionCup.All) and group</summary>
		public sealed record CupPos(Point2 Pos, int Type, int Group);

		public BCupGrip(string name, Vector3 size, IEnumerable<CupPos> cups) : base(name, size) => Cups = [.. cups];

		public List<CupPos>		Cups		{ get; }
		public int				NCups		=> Cups.Count;
		/// <summary>The group of each cup (cups of a group are switched together)</summary>
		public int[]			CupGroup	=> [.. Cups.Select(a => a.Group)];
		public bool				HasCupGroups => Cups.Select(a => a.Group).Distinct().Count() > 1;
		public IEnumerable<BSuctionCup> PossibleCups => BSuctionCup.All;
		/// <summary>The cup type most of its cups are</summary>
		public BSuctionCup		Cup			=> BSuctionCup.All[Math.Clamp(Cups.GroupBy(a => a.Type).MaxBy(a => a.Count())?.Key ?? 0, 0, BSuctionCup.All.Count - 1)];

		/// <summary>All cups on, each of its type</summary>
		public BCupGripConfig DefaultConfig => new("Default", [.. Cups.Select(_ => 1)], [.. Cups.Select(a => BSuctionCup.All[a.Type].Name)]) { Gripper = this };

		/// <summary>Replaces the cups (after the user edited them)</summary>
		public void UpdateCups(IEnumerable<CupPos> cups) { var l = cups.ToList(); Cups.Clear(); Cups.AddRange(l); }

		BSuctionCup TypeOf(int cup, BCupGripConfig config)
		{
			if (config?.CupType is { } types && cup < types.Length) return BSuctionCup.SafeGet(types[cup]);
			return BSuctionCup.All[Math.Clamp(Cups[cup].Type, 0, BSuctionCup.All.Count - 1)];
		}
		bool IsOn(int cup, BCupGripConfig config) => config?.CupState is not { } st || cup >= st.Length || st[cup] != 0;

		/// <summary>The cups (indices) that lie wholly on the flat part held by hold (the gripper's frame in the part's):
		/// the cup's rim inside the outer outline and outside every hole</summary>
		public IEnumerable<int> CupsOnPart(Matrix3 hold, Pline outline, IEnumerable<Pline> holes = null, BCupGripConfig config = null)
		{
			var poly = outline;
			var holeList = holes?.ToList() ?? [];
			for (int i = 0; i < Cups.Count; i++)
			{
				if (!IsOn(i, config)) continue;
				double r = TypeOf(i, config).Diameter / 2;
				var c = (Point2)(Cups[i].Pos * hold);
				bool on = poly.QContains(c) && poly.DistTo(c) >= r - 1e-6
					&& holeList.All(h => !h.QContains(c) && h.DistTo(c) >= r - 1e-6);
				if (on) yield return i;
			}
		}

		/// <summary>The cups on that lie off the part (they leak)</summary>
		public IEnumerable<int> GetLeakyCups(Matrix3 hold, Pline outline, IEnumerable<Pline> holes, BCupGripConfig config)
		{
			var on = CupsOnPart(hold, outline, holes, config).ToHashSet();
			return Enumerable.Range(0, Cups.Count).Where(i => IsOn(i, config) && !on.Contains(i));
		}

		/// <summary>The groups (ascending) with a cup on (every group with a cup when no config is given)</summary>
		public int[] GetActiveGroups(BCupGripConfig config = null)
			=> [.. CupGroup.Distinct().Order().Where(g => Enumerable.Range(0, Cups.Count).Any(i => Cups[i].Group == g && IsOn(i, config)))];

		/// <summary>The weight (kg) the cups switched on hold, with a safety factor of 2</summary>
		public override double GetPayload(BCupGripConfig config = null)
			=> Enumerable.Range(0, Cups.Count).Where(i => IsOn(i, config)).Sum(i => TypeOf(i, config).HoldForce) / 9.81 / 2;

		/// <summary>Checks a hold: the cups on must lie on the part, and those that do must hold its weight</summary>
		public override EBCStatus CheckHold(IGripSource src, BendTech tech)
		{
			var config = src.GripConfig as BCupGripConfig;
			if (BCellUtil.Outline(tech) is not { } outline) return 0;
			var on = CupsOnPart(src.GripperHoldXfm, outline, BCellUtil.Holes(tech), config).ToList();
			EBCStatus s = 0;
			if (on.Count == 0) return EBCStatus.NoGrip;
			if (on.Count < Enumerable.Range(0, Cups.Count).Count(i => IsOn(i, config))) s |= EBCStatus.Cups;
			double hold = on.Sum(i => TypeOf(i, config).HoldForce) / 9.81 / 2;
			if (BCellUtil.PartWeight(tech) > hold) s |= EBCStatus.Payload;
			return s;
		}

		/// <summary>A gripper of rows x cols cups of a type on a pitch, in one group per row</summary>
		public static BCupGrip MakeGrid(string name, int rows, int cols, double pitch, int type)
		{
			var cups = new List<CupPos>();
			for (int r = 0; r < rows; r++)
				for (int c = 0; c < cols; c++)
					cups.Add(new CupPos(new Point2((c - (cols - 1) / 2.0) * pitch, (r - (rows - 1) / 2.0) * pitch), type, r));
			// an aluminium plate 10 mm thick under the cups, 0.25 kg a cup
			return new BCupGrip(name, new(cols * pitch, rows * pitch, 150), cups) { Weight = Math.Round(cols * pitch * rows * pitch * 10 * 2.7e-6 + rows * cols * 0.25, 1) };
		}
	}
}
