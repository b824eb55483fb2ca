namespace Flux
{
	/// <summary>Chooses the cell's gripper for the part (from the grippers the cell can take) and places the holds on it.</summary>
	public class BCellComputer(BCellTech cell)
	{
		public BCellTech Cell { get; } = cell;

		/// <summary>The grippers the cell can take: cup grids and jaw grippers, then those the gripper-design service made</summary>
		public List<BGripper> GetGrippers() => [.. sLibrary, .. sDesigned];

		/// <summary>Adds a gripper the gripper-design service made (replacing one of the same name)</summary>
		public static void AddDesigned(BGripper g) { sDesigned.RemoveAll(a => a.Name == g.Name); sDesigned.Add(g); }
		static readonly List<BGripper> sDesigned = [];

		/// <summary>The grippers the cell can take; filtered: only those that hold the part's weight and whose footprint
		/// fits on its flat; changed: the filter left some out</summary>
		public List<BGripper> GetGrippers(bool filtered, out bool changed)
		{
			var all = GetGrippers();
			changed = false;
			if (!filtered) return all;
			double weight = BCellUtil.PartWeight(Cell.Tech);
			var flat = FlatSize;
			var fit = all.Where(a => a.GetPayload() >= weight && Math.Min(a.FPSize.X, a.FPSize.Y) <= Math.Min(flat.X, flat.Y)
				&& Math.Max(a.FPSize.X, a.FPSize.Y) <= Math.Max(flat.X, flat.Y)).ToList();
			changed = fit.Count != all.Count;
			return fit;
		}

		static readonly BGripper[] sLibrary = [BCupGrip.MakeGrid("Cup gripper 2x2", 2, 2, 120, 1),
			BCupGrip.MakeGrid("Cup gripper 3x4", 3, 4, 120, 2), BCupGrip.MakeGrid("Cup gripper 4x6", 4, 6, 150, 3),
			new BJawGrip("Jaw gripper 60", new Vector3(120, 80, 160), 60, 4000), new BJawGrip("Jaw gripper 120", new Vector3(180, 100, 200), 120, 8000),
			new BGripperM("MultigripperM", new Vector3(1200, 600, 200)), new BGripperS("MultigripperS", new Vector3(600, 600, 200))];

		/// <summary>The size of the part's flat (mm, the box of its outline)</summary>
		public Vector2 FlatSize
		{
			get
			{
				var o = BCellUtil.Outline(Cell.Tech);
				if (o == null) return new Vector2(0, 0);
				var b = new Bound2(o.Nodes);
				return new Vector2(b.XMax - b.XMin, b.YMax - b.YMin);
			}
		}

		/// <summary>Tools the cell for the part: unless keepGripper, takes the gripper the part names (its "GRIPPER" entry),
		/// else the lightest-payload one that carries the part and fits on its flat (else the lightest that carries it; jaw grippers only if ForceJawGrip, cup grippers only if
		/// ForceVacuumGrip); if resetHolds, puts every hold back on the centre of the flat. A locked gripper
		/// (GripperLocked) and its holds are kept.</summary>
		public void AutoTool(bool keepGripper, bool resetHolds)
		{
			if (Cell.GripperLocked && Cell.Gripper != null) return;
			if (!keepGripper || Cell.Gripper == null)
			{
				var choices = GetGrippers().Where(a => Cell.ForceJawGrip ? a is BJawGrip : !Cell.ForceVacuumGrip || a is BCupGrip).ToList();
				string named = Cell.Tech.Owner?.Info?.Dict.GetValueOrDefault("GRIPPER");
				double weight = BCellUtil.PartWeight(Cell.Tech);
				var fit = GetGrippers(true, out _);
				var g = choices.FirstOrDefault(a => a.Name == named)
					?? choices.Where(fit.Contains).MinBy(a => a.GetPayload())
					?? choices.Where(a => a.GetPayload() >= weight).MinBy(a => a.GetPayload())
					?? choices.MaxBy(a => a.GetPayload());
				if (g != null) Cell.Gripper = g;
				if (Cell.UsingJawGripper && Cell.Dispenser == null && Cell.Pickup is { } p)	// a jaw gripper picks from a dispenser
				{
					p.Shelf = Cell.Components.FirstOrDefault(a => a.Item is BDispenser);	// the machine's saved one, else one placed
					if (p.Shelf == null) Cell.Components.Add(p.Shelf = BCComponent.AutoPlace(Cell, BDispenser.All[0]));
					Cell.DispenserExpert.Recompute(false);
				}
			}
			if (!resetHolds) return;
			var hold = Cell.DefaultHold();
			if (Cell.Pickup != null) Cell.Pickup.GripperHoldXfm = hold;
			foreach (var r in Cell.Regrips) r.GripperHoldXfm = r.GripperHoldXfmBefore = hold;
			foreach (var op in Cell.Tech.Ops) op.GripperHoldXfm = hold;
		}
	}
}
