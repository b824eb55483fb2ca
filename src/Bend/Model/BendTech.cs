using System.Collections.Immutable;

namespace Flux
{
	/// <summary>The press-brake bending of a part: its bend ops in sequence (each a stage of the simulation), their
	/// setups and tools from the machine's inventory, backgauge positions, checks, the frame simulated and the NC
	/// output. Made by Part.DoSwitchToBending from the part's flat drawing and its bend lines.</summary>
	public partial class BendTech : Tech, ISimRoot
	{
		public BendTech(Part owner, BendMachine machine) : base(owner) => BMachine = machine;

		public BendMachine	BMachine	{ get; }
		public BToolLibrary	Inventory	=> BMachine?.Inventory;
		public Drawing2		Dwg			=> Owner?.Dwg;
		public Model3		Model		=> Owner?.Model;
		public double		Thickness	=> Owner?.Thickness ?? 0;
		public string		MatlName	=> Owner?.MatlName;

		/// <summary>The ops in bending order</summary>
		public List<BendOp>	Ops			{ get; } = [];
		public IEnumerable<BendOp> ValidOps	=> Ops.Where(a => !a.IsSkipped);
		public List<BendOp> UnskippedOps => ValidOps.ToList();
		public List<BendSetup> Setups	=> Ops.Select(a => a.Setup).Where(a => a != null).Distinct().ToList();

		/// <summary>A robot cell loads and unloads the brake (the machine has a robot)</summary>
		public bool			Robotic		=> BMachine?.HasRobot == true;

		/// <summary>Points of the part's outline in the flat (for placing it on the table)</summary>
		public List<Point2>	OutlinePts	=> Dwg == null ? [] : Dwg.E2PlinesStd.SelectMany(a => a.Pline.Nodes).ToList();

		#region State kept for the view
		public bool			CodeDirty	{ get; set; } = true;
		public bool			UserEdited	{ get; set; }
		public bool			UIDisplayed	{ get; set; }
		/// <summary>Manual sequencing under way: "F…" forward, "B…" backward (with the number of bends placed), null when
		/// off; setting it puts the bends placed so far in their places again (PickManualSeq)</summary>
		public string		ManualSeqStage { get => mManualSeq; set { mManualSeq = value; ApplyManualSeq(); PFire(EProp.Cursor); } }
		string mManualSeq;
		/// <summary>The view state the bending view left (restored when it comes back)</summary>
		public object		AgentState	{ get; set; }
		public bool			Thumbnailing { get; set; }

		public void UndoMark(int text) => Undo.Mark(text.XL());

		/// <summary>Gives the model's bends the K-factors of the ops (after radii or deductions were dialled)</summary>
		public void UpdateFlexKFactors(bool fire)
		{
			var flexes = Model?.Flexes.ToList() ?? [];
			foreach (var l in Ops.SelectMany(a => a.Lines))
				foreach (var f in flexes.Where(f => f.BendlineUID == l.UID))
					f.Spine.KFactor = l.KFactor;
			if (fire) PFire(EProp.Shape);
		}

		/// <summary>The machine's moving parts (table, ram, backgauge) posed at the frame, this bending's own</summary>
		public Mechanism	SimMechanism => mSimMech ??= BMachine?.MakeMechanism();
		Mechanism mSimMech;

		/// <summary>The part flat on the table, with room above for the ram</summary>
		public Bound3 Bound
		{
			get
			{
				var pts = OutlinePts;
				double len = BMachine?.TableLength ?? 0, w = pts.Count == 0 ? 0 : pts.Max(a => a.Y) - pts.Min(a => a.Y);
				return new Bound3(-Math.Max(len, 1) / 2, -w, -200, Math.Max(len, 1) / 2, w, 400);
			}
		}
		#endregion

		#region Checks
		public int		ErrorCount		=> Stages.Count(a => a is not BendOp { IsSkipped: true } && ((a.State & ~EBStatus.Warnings & ~EBStatus.Computing) != 0 || (a.CState & EBCStatus.Errors) != 0));
		public int		WarningCount	=> ValidOps.Count(a => (a.State & EBStatus.Warnings) != 0);
		public bool		AnyErrors		=> ErrorCount > 0;
		public bool		AnyWarnings		=> WarningCount > 0;

		/// <summary>Renumbers, places the gauges and rechecks every op</summary>
		public void Validate()
		{
			foreach (var op in Ops) op.DoPositionGauges();
			foreach (var op in Ops) op.Validate();
			PFire(EProp.Validate);
		}
		#endregion

		// INotifyPropChanged
		public void PWatch(PropChangedHandler handler, [System.Runtime.CompilerServices.CallerFilePath] string file = "",
						   [System.Runtime.CompilerServices.CallerLineNumber] int line = 0) => BA.PWatch(ref mPCHandler, handler, file, line);
		public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
		public void PFire(EProp prop) { if (NotifyDeferred > 0) DeferredProps.Add(prop); else mPCHandler.Fire(this, prop); }
		PropChangedHandler mPCHandler;

		/// <summary>Tensile strength Rm, yield Y (MPa) and Young's modulus E (MPa) of a material, by its name (mild steel
		/// when unknown)</summary>
		public static (double Rm, double Y, double E) Strength(string matl)
			=> Material.Find(matl ?? "", true).Name switch {
				"Stainless"	=> (600, 310, 200000),
				"Aluminium"	=> (220, 130, 70000),
				"Copper"	=> (220, 70, 117000),
				"Brass"		=> (350, 200, 100000),
				_			=> (400, 250, 210000) };
	}
}
