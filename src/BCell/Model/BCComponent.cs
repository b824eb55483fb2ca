namespace Flux
{
	/// <summary>An item placed in a bend cell: its heading (quarter turns, or half turns for items turned only by
	/// 180°), its height on the floor, the corner parts are stacked from, what the cell uses it for.</summary>
	public partial class BCComponent : CellComponent
	{
		public BCComponent(BCellTech owner, BCellItem item, CoordSystem cs) : base(item, Matrix3.To(cs)) => Owner = owner;

		public BCellTech Owner { get; }

		/// <summary>The heading in degrees (turned about the item's centre)</summary>
		public int NHeading
		{
			get => (int)Math.Round(Math.Atan2(CS.VecX.Y, CS.VecX.X) * 180 / Math.PI + 360) % 360;
			set
			{
				var s = Item.Size;
				var c = new Point2(s.X / 2, s.Y / 2) * Xfm;
				double a = value * Math.PI / 180;
				var x = new Vector3(Math.Cos(a), Math.Sin(a), 0);
				var org = c - (x * (s.X / 2)) - (new Vector3(-x.Y, x.X, 0) * (s.Y / 2));
				CS = new CoordSystem(org, x, new Vector3(-x.Y, x.X, 0));
				PFire(EProp.Shape);
			}
		}
		public int[] PossibleHeadings => Item.RotateBy180 ? [0, 180] : [0, 90, 180, 270];

		/// <summary>Height of the item's base above the cell's floor</summary>
		public double FloorZ { get => CS.Org.Z; set { CS = CS.WithOrg(CS.Org with { Z = value }); PFire(EProp.Shape); } }
		/// <summary>Only items standing on stands may be raised</summary>
		public bool CanChangeFloorZ => Item is BFurniture;
		public bool IsOnFloor => Item.IsFloorItem;

		/// <summary>The item's corner the parts are stacked from (its frame's origin) from the cell's datum; setting it
		/// moves the item, and the stages that use it are posed anew</summary>
		public Point3 Corner
		{
			get => CS.Org - (Owner?.CellOrigin ?? Vector3.Zero);
			set
			{
				CS = CS.WithOrg(value + (Owner?.CellOrigin ?? Vector3.Zero));
				PFire(EProp.Shape);
			}
		}
		/// <summary>Height of the floor parts lie on above the item's base</summary>
		public double FloorHeight => (Item as IBPallet)?.FloorHeight ?? Item.Size.Z;

		/// <summary>Blanks are picked from it / parts deposited on it (setting it makes it the pickup's or every
		/// deposit's shelf; clearing it leaves them without one)</summary>
		public bool ForPickup
		{
			get => Owner?.Pickup?.Shelf == this;
			set { if (Owner?.Pickup is { } p && value != ForPickup) p.Shelf = value ? this : null; }
		}
		public bool ForDeposit
		{
			get => Owner?.Deposits.Any(a => a.Shelf == this) == true;
			set { foreach (var d in Owner?.Deposits ?? []) if (value || d.Shelf == this) d.Shelf = value ? this : null; }
		}
		/// <summary>It comes from the machine's saved layout (the user does not swap its item)</summary>
		public bool IsFromConfig { get; set; }
		public bool IsInUse		=> ForPickup || ForDeposit;
		/// <summary>A light box used to find the blank's place</summary>
		public bool IsBacklight	=> Item is BLightBox && Owner?.Pickup?.BackLight == this;
		/// <summary>Separator sheets are laid between the layers of its stack</summary>
		public bool HasSeparatorSheet { get; set; }

		/// <summary>Places an item in the cell: on the floor beside the brake, the free place nearest the robot's rail
		/// not overlapping another component (stepping 100 mm along the rail, then away from it)</summary>
		public static BCComponent AutoPlace(BCellTech cell, BCellItem item)
		{
			var taken = cell.Components.Where(a => a.IsOnFloor).Select(a => a.FloorBound).ToList();
			var s = item.Size;
			double y0 = cell.Arm.RailY - 600 - s.Y;
			for (int ring = 0; ring < 30; ring++)
				for (int step = 0; step <= 60; step++)
				{
					double x = (step % 2 == 0 ? 1 : -1) * (step / 2) * 100 - s.X / 2;
					double y = y0 - ring * 200;
					var b = new Bound2(x, y, x + s.X, y + s.Y);
					if (!taken.Any(t => t.XMin < b.XMax && b.XMin < t.XMax && t.YMin < b.YMax && b.YMin < t.YMax))
						return new BCComponent(cell, item, new CoordSystem(new Point3(x, y, 0) + cell.CellOrigin));
				}
			return new BCComponent(cell, item, new CoordSystem(Point3.Zero + cell.CellOrigin));
		}

		/// <summary>Tells the bending a property changed (its shape, place or turn: the stages are posed anew)</summary>
		public void PFire(EProp prop)
		{
			if (prop == EProp.Shape) foreach (var s in Owner?.Tech.Stages.OfType<BCStage>() ?? []) s.Dirty();
			Owner?.Tech.PFire(prop);
		}
		public override string ToString() => Item.Name;
	}
}
