namespace Flux
{
	/// <summary>An item placed in a cell: the item and where it stands (Xfm: from the item's frame, its corner at the
	/// origin, to the cell's), with the mechanism that shows it.</summary>
	public abstract class CellComponent
	{
		public CellComponent(BCellItem item, Matrix3 xfm)
		{
			mItem = item;
			Xfm = xfm ?? Matrix3.Identity;
		}

		public BCellItem Item { get => mItem; set { mItem = value; mMech = null; ItemSwapped(); } }
		/// <summary>The item was swapped for another (the cup panel's gripper choice)</summary>
		protected abstract void ItemSwapped();
		BCellItem mItem;
		public Matrix3 Xfm { get => mXfm; set { mXfm = value; if (mMech != null) mMech.Xfm = value; } }
		Matrix3 mXfm;
		public CoordSystem CS { get => Xfm.ToCS(); set => Xfm = Matrix3.To(value); }

		/// <summary>The item's box as a mechanism placed by Xfm, picked as the component: a floor item's from its corner, an
		/// item on the robot (a gripper) centred on the tip and reaching back from it, behind its cups</summary>
		public Mechanism Mech => mMech ??= new Mechanism(Item.Name, BendGeometry.Box(Box).ToModel()) { Xfm = Xfm, SelectionProxy = this };
		Bound3 Box => Item.Size is var s && Item.IsFloorItem ? new(0, 0, 0, s.X, s.Y, s.Z)
			: new(-s.X / 2, -s.Y / 2, -s.Z, s.X / 2, s.Y / 2, -((Item as BCupGrip)?.Cup.Height ?? 0));
		Mechanism mMech;

		/// <summary>The item's floor print in the cell</summary>
		public Bound2 FloorBound
		{
			get
			{
				var s = Item.Size;
				return new Bound2(new[] { new Point2(0, 0), new(s.X, 0), new(s.X, s.Y), new(0, s.Y) }.Select(p => (Point2)(p * Xfm)));
			}
		}
	}
}
