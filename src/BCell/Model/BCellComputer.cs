namespace Flux
{
	/// <summary>Chooses the cell's gripper for the part (from the grippers the cell can take) and places the holds on it.</summary>
	public class BCellComputer(BCellTech cell)
	{
		public BCellTech Cell { get; } = cell;

		/// <summary>The grippers the cell can take: cup grids and jaw grippers</summary>
		public List<BGripper> GetGrippers() => [.. sLibrary];

		static readonly BGripper[] sLibrary = [BCupGrip.MakeGrid("Cup gripper 2x2", 2, 2, 120, 1),
			BCupGrip.MakeGrid("Cup gripper 3x4", 3, 4, 120, 2), BCupGrip.MakeGrid("Cup gripper 4x6", 4, 6, 150, 3),
			new BJawGrip("Jaw gripper 60", new Vector3(120, 80, 160), 60, 4000), new BJawGrip("Jaw gripper 120", new Vector3(180, 100, 200), 120, 8000)];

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
		/// else the lightest-payload one that carries the part (jaw grippers only if ForceJawGrip, cup grippers only if
		/// ForceVacuumGrip); if resetHolds, puts every hold back on the centre of the flat</summary>
		public void AutoTool(bool keepGripper, bool resetHolds)
		{
			if (!keepGripper || Cell.Gripper == null)
			{
				var choices = GetGrippers().Where(a => Cell.ForceJawGrip ? a is BJawGrip : !Cell.ForceVacuumGrip || a is BCupGrip).ToList();
				string named = Cell.Tech.Owner?.Info?.Dict.GetValueOrDefault("GRIPPER");
				double weight = BCellUtil.PartWeight(Cell.Tech);
				var g = choices.FirstOrDefault(a => a.Name == named)
					?? choices.Where(a => a.GetPayload() >= weight).MinBy(a => a.GetPayload())
					?? choices.MaxBy(a => a.GetPayload());
				if (g != null) Cell.Gripper = g;
			}
			if (!resetHolds) return;
			var hold = Cell.DefaultHold();
			if (Cell.Pickup != null) Cell.Pickup.GripperHoldXfm = hold;
			foreach (var r in Cell.Regrips) r.GripperHoldXfm = r.GripperHoldXfmBefore = hold;
			foreach (var op in Cell.Tech.Ops) op.GripperHoldXfm = hold;
		}
	}
}
