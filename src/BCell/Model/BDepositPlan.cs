namespace Flux
{
	/// <summary>How the bent parts are stacked on the deposit pallet: Qty parts along X, along Y and in layers, with
	/// gaps between them (XYGap), every other layer shifted by StackShift; each deposit part (two for the alternating
	/// patterns) starts at its corner of the pallet's floor and fills rows along X (or Y first).</summary>
	public class BDepositPlan
	{
		/// <summary>A part of the plan: its start corner and order, how it is turned and dropped</summary>
		public class Part
		{
			public Part(BDepositPlan plan, CoordSystem canonicalDropCS)
			{
				Plan = plan;
				CanonicalDropCS = canonicalDropCS;
			}

			public BDepositPlan	Plan		{ get; }
			public ECorner		StartCorner	{ get; set; }
			/// <summary>Fill columns along Y first</summary>
			public bool			YFirst		{ get; set; }
			/// <summary>Offset of every other row (mm, along X and Y)</summary>
			public Vector2		Stagger		{ get; set; }
			/// <summary>Offset of all of this part's places (mm): shifts it against the plan's other part</summary>
			public Vector2		IntraStagger { get; set; }
			/// <summary>How many of this part are laid before the other part takes over (alternating batch; 0: a layer)</summary>
			public int			Batch		{ get; set; }
			/// <summary>The part keeps the pose it is dropped in (not laid level when it comes to rest)</summary>
			public bool			FreezeRest	{ get; set; }
			/// <summary>How high above its place the gripper lets the part go (mm)</summary>
			public double		Height		{ get; set; } = 5;
			/// <summary>Pitch in degrees</summary>
			public double		DPitch		{ get => Pitch * 180 / Math.PI; set => Pitch = value * Math.PI / 180; }
			/// <summary>Index of the part in its plan</summary>
			public int			Index		=> Plan.Parts.IndexOf(this);
			/// <summary>The cell's deposit stage that lays this part (null: none yet)</summary>
			public BCDeposit	Deposit		=> Plan.Cell?.Deposits.FirstOrDefault(a => a.NDeposit == Index);
			/// <summary>A separator sheet is laid on each layer of this part (setting it gives its deposit the cell's
			/// stack of sheets, placing one when the cell has none)</summary>
			public bool			Separator
			{
				get => Deposit?.SeparatorInfo != null;
				set
				{
					if (Deposit is not { } d || value == Separator) return;
					if (!value) { d.SeparatorInfo = null; return; }
					var cell = Plan.Cell;
					var stack = cell.Components.FirstOrDefault(a => a.Item is BSeparator);
					if (stack == null) cell.Components.Add(stack = BCComponent.AutoPlace(cell, BSeparator.All[0]));
					d.SeparatorInfo = new BSeparatorInfo(d, stack);
				}
			}

			/// <summary>The deposit stage for this part, on the shelf of the plan's first deposit</summary>
			public BCDeposit MakeDeposit() => new(Plan.Cell, Plan.Cell.Deposits.FirstOrDefault()?.Shelf, Index);
			/// <summary>The part is regripped before it is deposited: setting it gives the part's deposit a regrip after the
			/// last bend (added unless the deposit has one), clearing it leaves the deposit without</summary>
			public bool			UseRegrip
			{
				get => Deposit is { RegripId: not -1 };
				set
				{
					if (Deposit is { } d && value != UseRegrip)
						d.RegripId = value ? Plan.Cell.AddRegrip(null, BCRegrip.EFlavor.PostBend, true).UID : -1;
				}
			}
			/// <summary>Turn of the part about the vertical (degrees, as the deposit panel's Yaw)</summary>
			public double		DYaw		{ get; set; }
			/// <summary>Tilt of an inclined part (radians)</summary>
			public double		Pitch		{ get; set; }
			/// <summary>The part's frame on the stack before pitch and yaw; DropCS with them</summary>
			public CoordSystem	CanonicalDropCS { get; set; }
			public CoordSystem	DropCS		=> CanonicalDropCS * Matrix3.Rotation(CanonicalDropCS.Org, Vector3.ZAxis, DYaw * Math.PI / 180) * Matrix3.Rotation(CanonicalDropCS.Org, CanonicalDropCS.VecX, Pitch);
			/// <summary>Where the part comes to rest after the drop (level)</summary>
			public CoordSystem	RestCS		=> CanonicalDropCS * Matrix3.Rotation(CanonicalDropCS.Org, Vector3.ZAxis, DYaw * Math.PI / 180);

			/// <summary>Lowers the pitch of an inclined part to the gentlest drop its expert allows; false when it was already</summary>
			public bool AutoPitch()
			{
				double p = BDepositExpert.PitchForGentlerDrop(Pitch);
				if (p.EQ(Pitch)) return false;
				Pitch = p;
				return true;
			}
		}

		public BDepositPlan() => Parts.Add(new Part(this, CoordSystem.World));

		/// <summary>The cell the plan stacks for (null: a plan on its own)</summary>
		public BCellTech	Cell		{ get; init; }

		public List<Part>	Parts		{ get; } = [];
		/// <summary>The pattern; a two-part pattern adds the second part (a one-part one but Manual drops the others),
		/// and the cell's deposits follow the parts</summary>
		public EBDeposit	Pattern
		{
			get => mPattern;
			set
			{
				mPattern = value;
				if (value.TwoParts() && Parts.Count < 2) Parts.Add(new Part(this, Parts[0].CanonicalDropCS));
				else if (!value.TwoParts() && value != EBDeposit.Manual && Parts.Count > 1) Parts.RemoveRange(1, Parts.Count - 1);
				Cell?.SanityCheckDeposits(true);
			}
		}
		EBDeposit mPattern;
		public NPoint3		Qty			{ get; set; } = new(1, 1, 10);
		public Vector2		XYGap		{ get; set; } = new(20, 20);
		public Vector2		StackShift	{ get; set; }
		/// <summary>Fill each place of the grid up to the stack's top before the next (else layer by layer); two parts
		/// share each pile by turns</summary>
		public bool			ByPile		{ get; set; }
		public int			WeaveN		{ get; set; } = 1;
		public double		WeaveGap	{ get; set; }
		/// <summary>Separator sheets between layers (a part of the plan has them)</summary>
		public bool			UsesSeparator => Parts.Any(a => a.Separator);
		/// <summary>The outline of the stack's floor print (updated by the deposit expert)</summary>
		public Pline		Hull		{ get; set; }

		public bool TwoParts		=> Pattern.TwoParts();
		public bool IsSimple		=> Pattern == EBDeposit.Simple;
		public bool IsAlternating	=> Pattern == EBDeposit.Alternating;
		public bool IsAlternatingBatch => Pattern == EBDeposit.AlternatingBatch;
		public bool IsWeave			=> Pattern == EBDeposit.Weave;
		public bool IsInclined		=> Pattern is EBDeposit.Inclined or EBDeposit.InclinedPair;
		public bool IsInclinedPair	=> Pattern == EBDeposit.InclinedPair;
		public bool IsBasket		=> Pattern == EBDeposit.Basket;
		public bool IsManual		=> Pattern == EBDeposit.Manual;

		/// <summary>By pile where the deposit panel offers it: not with separator sheets (each lies on a whole layer), a
		/// basket or inclined parts</summary>
		bool Piled => ByPile && !UsesSeparator && !IsBasket && !IsInclined;
		int PerLayer => Math.Max(Qty.X, 1) * Math.Max(Qty.Y, 1);
		int Total => PerLayer * Math.Max(Qty.Z, 1);

		/// <summary>How many parts of deposit part n the stack takes (two parts share it by turns, as Enum lays them)</summary>
		public int CParts(int n) => !TwoParts ? Total : Total / (2 * Batch) * Batch + Math.Clamp(Total % (2 * Batch) - n * Batch, 0, Batch);
		/// <summary>How many of a part are laid before the other part takes over (Enum's turns)</summary>
		int Batch => IsAlternatingBatch ? Math.Max(Parts[0].Batch > 0 ? Parts[0].Batch : PerLayer, 1) : 1;

		/// <summary>The parts in the order they are laid: which deposit part, its count among that part's, and overall
		/// (Manual: each place takes every part by turns)</summary>
		public IEnumerable<(int NDeposit, int NSpecific, int NOverall)> Enum()
		{
			int[] count = new int[Math.Max(Parts.Count, 2)];
			for (int i = 0; i < Total * (IsManual ? Parts.Count : 1); i++)
			{
				int batch = Parts[0].Batch > 0 ? Parts[0].Batch : PerLayer;
				int nd = IsManual ? i % Parts.Count : !TwoParts ? 0 : IsAlternatingBatch ? (i / batch) % 2 : i % 2;
				yield return (nd, count[nd]++, i);
			}
		}

		/// <summary>The k-th part of deposit part n on the floor (the floor's frame, its surface at Z 0): turned as it
		/// rests (RestCS), placed by its turned box (the bent part as held) from the part's start corner, row by row (or
		/// column by column), layer on layer (by pile: each place up to the top before the next) with every other layer
		/// shifted by StackShift; every other row shifted by the part's Stagger (Manual: every place of a part added by
		/// hand, beside D1's)</summary>
		public Matrix3 PartXfm(int n, int k, Bound3 box, Bound2 floor)
		{
			var part = Parts[Math.Clamp(n, 0, Parts.Count - 1)];
			var turn = Matrix3.To(part.RestCS);
			var turned = Placed(box, turn);
			int kn = Math.Min(k, CParts(n) - 1);
			int overall = TwoParts ? (2 * (kn / Batch) + n) * Batch + kn % Batch : k;	// its place in Enum's order
			int nx = Math.Max(Qty.X, 1), ny = Math.Max(Qty.Y, 1), nz = Math.Max(Qty.Z, 1);
			int layer = Piled ? overall % nz : overall / PerLayer, idx = Piled ? overall / nz : overall % PerLayer;
			var lead = IsManual || Piled ? Parts[0] : part;	// parts sharing the places fill them from the first one's corner, its way
			int ix = lead.YFirst ? idx / ny : idx % nx, iy = lead.YFirst ? idx % ny : idx / nx;
			// parts sharing the rows (or piles, or by hand each place) are laid in slots of the larger of their turned footprints
			var size = TwoParts || IsManual ? Parts.Select(a => Placed(box, Matrix3.To(a.RestCS)).Size).Aggregate((a, b) => new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z))) : turned.Size;
			double sx = size.X + XYGap.X, sy = size.Y + XYGap.Y;
			var stagger = ((IsManual ? n > 0 : iy % 2 == 1) ? part.Stagger : Vector2.Zero) + part.IntraStagger;
			bool right = lead.StartCorner is ECorner.BR or ECorner.TR, top = lead.StartCorner is ECorner.TR or ECorner.TL;
			double x = right ? floor.XMax - turned.Size.X - ix * sx - stagger.X : floor.XMin + ix * sx + stagger.X;
			double y = top ? floor.YMax - turned.Size.Y - iy * sy - stagger.Y : floor.YMin + iy * sy + stagger.Y;
			if (layer % 2 == 1) { x += StackShift.X; y += StackShift.Y; }
			double z = layer * size.Z;
			return turn * Matrix3.Translation(new Vector3(x - turned.XMin, y - turned.YMin, z - turned.ZMin));
		}

		/// <summary>The k-th part of deposit part n as the gripper lets it go: on its place (PartXfm) tilted by the part's
		/// pitch about the axis DropCS tilts about (the canonical frame's X) through its edge along it that stays lowest,
		/// its lowest point Height above the place</summary>
		public Matrix3 DropXfm(int n, int k, Bound3 box, Bound2 floor)
		{
			var part = Parts[Math.Clamp(n, 0, Parts.Count - 1)];
			var rest = PartXfm(n, k, box, floor);
			var b = Placed(box, rest);
			var edge = new Point3(b.XMin, part.Pitch > 0 ? b.YMin : b.YMax, b.ZMin);
			var tilt = rest * Matrix3.Rotation(edge, part.CanonicalDropCS.VecX, part.Pitch);
			return tilt * Matrix3.Translation(Vector3.ZAxis * (b.ZMin - Placed(box, tilt).ZMin + part.Height));
		}

		/// <summary>The box around a box's corners moved by m</summary>
		static Bound3 Placed(Bound3 box, Matrix3 m)
			=> new(from x in new[] { box.XMin, box.XMax } from y in new[] { box.YMin, box.YMax } from z in new[] { box.ZMin, box.ZMax } select new Point3(x, y, z) * m);

		/// <summary>Do all the parts of deposit part n lie within the floor?</summary>
		public bool Fits(int n, Bound3 box, Bound2 floor)
		{
			for (int k = 0; k < CParts(n); k++)
			{
				var b = Placed(box, PartXfm(n, k, box, floor));
				if (b.XMin < floor.XMin - 1e-6 || b.YMin < floor.YMin - 1e-6 || b.XMax > floor.XMax + 1e-6 || b.YMax > floor.YMax + 1e-6) return false;
			}
			return true;
		}
	}
}
