namespace Flux
{
	/// <summary>A press brake (index type "Bend"): its table, ram, backgauge and force, its tool inventory
	/// (mc:&lt;id&gt;/tools.txt, see BToolLibrary) and its settings (mc:&lt;id&gt;/settings.curl).</summary>
	public partial class BendMachine : Machine
	{
		/// <summary>The machine new bending technologies use: the one last chosen, else the first installed</summary>
		public static BendMachine Default
		{
			get => sDefault ??= MCIndex.Installed.Where(a => a.Type == "Bend").Select(a => Get(a.Id, silent: true)).OfType<BendMachine>().FirstOrDefault();
			set => sDefault = value;
		}
		static BendMachine sDefault;

		public BendCAMSettings Settings => new(this);
		public override Sheaf FullSettings => Settings;

		/// <summary>How the brake calculates its bends</summary>
		public BendCalc BendCalc => BendCalc.Of(Settings.BendCalc);

		/// <summary>Length of the table and beam (mm)</summary>
		public double TableLength => Settings.TableLength is > 0 and var l ? l : 3100;

		/// <summary>The most force the ram gives (kN)</summary>
		public double MaxForce		{ get; set; } = 1000;
		/// <summary>Opening of the ram above the table when up (mm; the tools stand in it)</summary>
		public double OpenHeight	{ get; set; } = 500;
		/// <summary>The backgauge's reach from the die centre (mm) and its number of fingers</summary>
		public double BGXMin		{ get; set; } = 5;
		public double BGXMax		{ get; set; } = 600;
		public int	  BGCount		{ get; set; } = 2;

		public bool	IsNCAllowed		=> !Permit.Trial && !Permit.Viewer;
		public bool	IsTrumpf		=> Name?.Contains("Trumpf", StringComparison.OrdinalIgnoreCase) == true;
		/// <summary>A robot cell serves the brake</summary>
		public bool	HasRobot		{ get => Settings.HasRobot; set => Settings.HasRobot = value; }
		/// <summary>The cell's layout may not be changed</summary>
		public bool	IsConfigLocked	{ get; set; }
		/// <summary>The brake measures angles with lasers (ACB)</summary>
		public bool	HasACBLaser		{ get => Settings.HasACBLaser; set => Settings.HasACBLaser = value; }
		public string NCExtension	=> Settings.NCExtension is { Length: > 0 } ext ? ext : "bnc";

		/// <summary>The tools in stock</summary>
		public BToolLibrary Inventory
		{
			get => mInventory ??= Id == null ? new BToolLibrary() : BToolLibrary.Load($"mc:{Id}/tools.txt");
			set => mInventory = value;
		}
		BToolLibrary mInventory;

		public const string RamName = "Ram", BGName = "Backgauge";

		/// <summary>A set of the moving parts (each bending poses its own): the table, with the ram (rising along Z, JValue
		/// its opening above the die) and the backgauge (back along Y, JValue its depth) on it</summary>
		public Mechanism MakeMechanism()
		{
			var table = new Mechanism("Table");
			table.Add(new Mechanism(RamName) { Joint = Mechanism.EJoint.Linear, JAxis = Vector3.ZAxis, JMin = -50, JMax = OpenHeight, JValue = OpenHeight });
			table.Add(new Mechanism(BGName) { Joint = Mechanism.EJoint.Linear, JAxis = Vector3.YAxis, JMin = 0, JMax = BGXMax });
			return table;
		}

		/// <summary>Shows only what the brake has: no ACB lasers without them, no robot without a cell</summary>
		public static void UpdateVisibility(BendViewSettings view, Mechanism mech, BendMachine bm, object cell)
		{
			if (bm == null) return;
			if (!bm.HasACBLaser) view.ShowBACBLaser = EShading.Off;
			if (cell == null || !bm.HasRobot) view.ShowBRobot = EShading.Off;
		}
	}
}
