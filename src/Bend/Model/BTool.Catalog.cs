namespace Flux
{
	/// <summary>A piece the catalogue sells of a tool: its length, kind and article, finish, how many a set holds, its
	/// order number, and how much of its length counts in a mount (a horn reaches partly beside the tool).</summary>
	public readonly record struct BCatalogPiece(float Length, BTool.EPiece Kind, int WZGArt, BTool.EFinish Finish, int Qty, string OrderNo, float InsertLength);

	public abstract partial class BTool
	{
		/// <summary>The tolerance (mm) the tool's outline is drawn to</summary>
		public const double TessErr = 0.05;

		/// <summary>The catalogue's set of pieces of the tool: as set, else one standard piece of each length in stock</summary>
		public IReadOnlyList<BCatalogPiece> CatalogSet
		{
			get => mCatalog ?? Stock.Where(a => a.Key > 0).Select(a => new BCatalogPiece(a.Key, EPiece.Std, 0, EFinish.None, a.Value, "", a.Key)).ToList();
			set => mCatalog = value;
		}
		IReadOnlyList<BCatalogPiece> mCatalog;

		/// <summary>The catalogue pieces the inventory has of the tool (horns and blocks always: they come with a set)</summary>
		public IEnumerable<BCatalogPiece> GetCatalogPieces(BToolLibrary inventory)
		{
			var have = inventory?[this].ToList() ?? [];
			return CatalogSet.Where(c => c.Kind is EPiece.L or EPiece.R or EPiece.B || have.Any(p => p.Length.EQ(c.Length, 0.05)));
		}

		/// <summary>The tool may be mounted turned round (its outline is not symmetric)</summary>
		public bool CanFlip
		{
			get
			{
				var b = new Bound2(Shape);
				return !b.IsEmpty && (Math.Abs(b.XMin + b.XMax) > 0.5 || Shape.Any(p => p.Nodes.Any(n => Shape.Min(q => q.DistTo(new Point2(-n.X, n.Y))) > 0.5)));
			}
		}

		/// <summary>The tool hangs by a blade in its holder (or is a holder with a window): the two turn round together</summary>
		public bool FlipTogether => TopValency.IsBlade() || BottomValency == EBValency.Window;

		/// <summary>The tool hangs by a blade</summary>
		public bool IsBlade => TopValency.IsBlade();

		/// <summary>A die with two V openings</summary>
		public virtual bool IsDoubleVDie => false;

		/// <summary>Parameters of a special tool: for a double-V holder the y offsets (mm) of its two slots</summary>
		public double[] SplParams { get; set; } = [];
	}

	public sealed partial class BPunch
	{
		/// <summary>The catalogue sells left / right horns for the punch</summary>
		public bool HasLeftEar => CatalogSet.Any(a => a.Kind == EPiece.L);
		public bool HasRightEar => CatalogSet.Any(a => a.Kind == EPiece.R);

		/// <summary>Can this punch stand in for other: the same tip angle and radius (and a hem punch for a hem)</summary>
		public bool CanReplace(BPunch other, bool hem)
			=> Angle.EQ(other.Angle, 0.5) && Radius.EQ(other.Radius, 0.1) && (!hem || IsHemPunch == other.IsHemPunch);
	}

	public sealed partial class BDie
	{
		/// <summary>The V opening between the shoulders' tangent points</summary>
		public double VWidthTangent => VWidthType == EVWidthType.Tangent ? VWidth
			: VWidth - 2 * Radius * Math.Tan(Math.Max(Math.PI - Angle.D2R(), 0) / 4);

		/// <summary>The die's other V (a double-V die; null for a single V)</summary>
		public BDie Twin { get; set; }
		public override bool IsDoubleVDie => Twin != null;

		/// <summary>Bends the same: V width, angle and radius alike (and the height too when strict)</summary>
		public bool Equivalent(BDie other, bool strict)
			=> VWidthTangent.EQ(other.VWidthTangent, 0.1) && Angle.EQ(other.Angle, 0.5) && Radius.EQ(other.Radius, 0.1)
			&& (!strict || Height.EQ(other.Height, 0.1));
	}

	public static class BPieceExtensions
	{
		/// <summary>The same piece: length, kind, article, finish and custom counter</summary>
		public static bool EQ(this BTool.Piece a, BTool.Piece b)
			=> a.Length.EQ(b.Length, 0.05) && a.Kind == b.Kind && a.WZGArt == b.WZGArt && a.Finish == b.Finish && a.mCustomCounter == b.mCustomCounter;

		/// <summary>The piece is of the catalogue piece: length, kind and finish</summary>
		public static bool EQ(this BTool.Piece a, BCatalogPiece c) => a.Length.EQ(c.Length, 0.05) && a.Kind == c.Kind && a.Finish == c.Finish;

		/// <summary>Moves the item at n by delta places; false when it would leave the list</summary>
		public static bool ShiftItem<T>(this List<T> list, int n, int delta)
		{
			int m = n + delta;
			if (n < 0 || n >= list.Count || m < 0 || m >= list.Count) return false;
			var item = list[n];
			list.RemoveAt(n);
			list.Insert(m, item);
			return true;
		}
	}
}
