namespace Flux
{
	/// <summary>The cell's stages, gripper, deposit plan and regrip stations; its saved layout.</summary>
	public partial class BCellTech
	{
		public BCPickup			Pickup		{ get; set; }
		public List<BCRegrip>	Regrips		{ get; } = [];
		public AList<BCDeposit>	Deposits	{ get; } = [];
		/// <summary>The robot's gripper: its component's item (GripperBC, among the cell's components; the cup panel swaps the item)</summary>
		public BGripper			Gripper		{ get => (BGripper)GripperBC?.Item; set => SetGripper(value); }
		/// <summary>The deposit plan (a new one fitted to the deposit pallet by the deposit expert)</summary>
		public BDepositPlan		DPlan		{ get { if (mDPlan == null) { mDPlan = new() { Cell = this }; DepositExpert.Initialize(); } return mDPlan; } }
		BDepositPlan mDPlan;
		public BDepositExpert	DepositExpert => mDepositExpert ??= new(this);
		BDepositExpert mDepositExpert;
		public List<BRegripStn>	RegripStns	{ get; } = [];
		/// <summary>Where the regrip station stands when the cell has none placed (beside the brake)</summary>
		public Point3			RegripStnHome => new(-1200, -900, 0);
		/// <summary>The cell uses a jaw gripper (blanks come from a dispenser)</summary>
		public bool				UsingJawGripper => Gripper is BJawGrip;

		/// <summary>The tip frame at which the robot holds the part up to the brake: in front of the die, the tool level
		/// and pointing at the brake</summary>
		public CoordSystem		LoadCS		=> new(new Point3(0, -400, 150), Vector3.XAxis, Vector3.ZAxis);

		/// <summary>A hold on the middle of the part's largest plane (its handle; else the centre of its flat), on its top face (the gripper pointing down)</summary>
		public Matrix3 DefaultHold()
		{
			var o = BCellUtil.Outline(Tech);
			var b = o == null ? new Bound2(0, 0, 0, 0) : new Bound2(o.Nodes);
			var c = new Point3((b.XMin + b.XMax) / 2, (b.YMin + b.YMax) / 2, 0);
			if (Tech.Model?.Planes.Where(a => a.TrueShape.Length > 0).MaxBy(a => a.TrueShape[0].Area) is { } plane)
				c = Point3.Zero * BCellUtil.HandleToFlat(Tech, plane, UsingJawGripper);
			return Matrix3.To(new CoordSystem(new Point3(c.X, c.Y, Tech.Thickness), Vector3.XAxis, -Vector3.YAxis));
		}

		/// <summary>The bent part's box as held (its model's box, else its flat's)</summary>
		public Bound3 PartBox => Tech.Model?.Bound is { IsEmpty: false } b ? b : FlatBox;

		/// <summary>The flat blank's box: its outline with the thickness</summary>
		public Bound3 FlatBox
		{
			get
			{
				var o = BCellUtil.Outline(Tech);
				var f = o == null ? new Bound2(0, 0, 100, 100) : new Bound2(o.Nodes);
				return new Bound3(f.XMin, f.YMin, 0, f.XMax, f.YMax, Math.Max(Tech.Thickness, 0.1));
			}
		}

		/// <summary>The regrip station for a regrip: the one whose jaws take the part's width across the hold and
		/// stands nearest the robot's sled at the stage before</summary>
		public BRegripStn ChooseRegripStn(BCRegrip r)
		{
			var hold = r.GripperHoldXfmBefore.ToCS();
			var box = PartBox;
			double width = Math.Abs(hold.VecY.X) > Math.Abs(hold.VecY.Y) ? box.XMax - box.XMin : box.YMax - box.YMin;
			return BRegripStn.Choose(RegripStns, width, r.StartPose.Axes[0]);
		}

		#region Saved layout
		/// <summary>Where the machine's cell layout is kept</summary>
		string ConfigFile => Tech.BMachine?.Id is { } id ? Path.Combine(AppContext.BaseDirectory, "Machines", id, "cell.txt") : null;

		/// <summary>Builds the cell from the machine's saved layout (components by item name, heading and place; the
		/// gripper: the one of its name the cell can take, else a grid of its saved rows, columns and pitch), else a
		/// standard cell: a pickup pallet left of the brake, a deposit pallet right of it, a 3x4 cup gripper and one
		/// regrip station</summary>
		public void LoadConfig()
		{
			Components.Clear();
			var file = ConfigFile;
			if (file != null && File.Exists(file))
				foreach (var line in File.ReadAllLines(file))
				{
					var f = line.Split('|');
					if (f.Length < 6 || !double.TryParse(f[2], out double x) || !double.TryParse(f[3], out double y) || !double.TryParse(f[4], out double z) || !int.TryParse(f[5], out int h)) continue;
					var item = BCellItem.AllItems.FirstOrDefault(a => a.Name == f[1]);
					if (f[0] == "G") { Gripper = Computer.GetGrippers().OfType<BCupGrip>().FirstOrDefault(a => a.Name == f[1]) ?? BCupGrip.MakeGrid(f[1], (int)x, (int)y, z, h); continue; }
					if (item == null) continue;
					var r = Matrix3.Rotation(EAxis.Z, h * Math.PI / 180);	// the place saved is the turned item's corner
					var c = new BCComponent(this, item, new CoordSystem(new Point3(x, y, z), Vector3.XAxis * r, Vector3.YAxis * r)) { IsFromConfig = true };
					Components.Add(c);
					if (f[0] == "P") Pickup = new BCPickup(this, c);
					else if (f[0] == "D") Deposits.Add(new BCDeposit(this, c, Deposits.Count));
				}
			if (Pickup?.Shelf.Item is null or BDispenser && Components.Any(a => a.IsOnFloor))	// the cell's cup gripper picks from a pallet (one placed if none), not a saved jaw cell's dispenser
				Pickup = new BCPickup(this, Components.FirstOrDefault(a => a.Item is BPallet { CouldPickup: true } && !a.ForDeposit) ?? new PickupExpert(this).AddPallet(true, BPallet.All[0]));
			if (!Components.Any(a => a.IsOnFloor))
			{
				var pick = new BCComponent(this, BPallet.All[0], new CoordSystem(new Point3(-2500, -2600, 0) + CellOrigin));
				var drop = new BCComponent(this, BPallet.All[0], new CoordSystem(new Point3(1300, -2600, 0) + CellOrigin));
				Components.AddRange([pick, drop]);
				Pickup = new BCPickup(this, pick);
				Deposits.Add(new BCDeposit(this, drop, 0));
			}
			Gripper ??= BCupGrip.MakeGrid("Cup gripper 3x4", 3, 4, 120, 2);
			if (RegripStns.Count == 0) RegripStns.Add(new BRegripStn("Regrip station", RegripStnHome, new(-600, 600), new(20, 1500)));
		}

		/// <summary>Saves the layout for the machine: a line per component (P pickup, D deposit, C other: item name,
		/// place, heading) and the gripper's grid</summary>
		public void SaveConfig()
		{
			var file = ConfigFile;
			if (file == null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			var lines = Components.Select(c => $"{(c.ForPickup ? "P" : c.ForDeposit ? "D" : "C")}|{c.Item.Name}|{c.CS.Org.X}|{c.CS.Org.Y}|{c.CS.Org.Z}|{c.NHeading}").ToList();
			if (Gripper is BCupGrip g && g.Cups.Count > 0)
			{
				int rows = g.Cups.Select(a => a.Pos.Y).Distinct().Count(), cols = g.NCups / Math.Max(rows, 1);
				double pitch = cols > 1 ? g.Cups[1].Pos.X - g.Cups[0].Pos.X : 120;
				lines.Add($"G|{g.Name}|{rows}|{cols}|{pitch}|{g.Cups[0].Type}");
			}
			File.WriteAllLines(file, lines);
		}
		#endregion
	}
}
