using System.Globalization;

namespace Flux
{
	/// <summary>A press-brake tool of the inventory (a punch, a die, an adapter...): its shape data and the pieces of it in
	/// stock, by length (mm), from which mounts are composed.</summary>
	public abstract partial class BTool
	{
		public enum EKind { Punch, Die, Adapter, Block }

		/// <summary>The kind of a piece: a standard section, a bar, a left or right horn (ear), a hem block, an ACB piece</summary>
		public enum EPiece { Std, Bar, L, R, B, ACB }

		public enum EFinish { None, Hardened, Coated }

		/// <summary>One piece of a mount: its length and kind ("R50" is a right horn of 50 mm), its catalogue article
		/// (WZGArt), and whether it is mounted turned round</summary>
		public struct Piece : IComparable<Piece>
		{
			public Piece(double length, EPiece kind = EPiece.Std, EFinish finish = EFinish.None)
				=> (Length, Kind, Finish) = (length, kind, finish);

			/// <summary>A piece of a catalogue article: 17 and 18 are the left and right horns</summary>
			public Piece(double length, int wzgArt, EFinish finish)
				: this(length, wzgArt switch { 17 => EPiece.L, 18 => EPiece.R, _ => EPiece.Std }, finish) => WZGArt = wzgArt;

			/// <summary>From a code: an optional kind letter (L, R, B) then the length</summary>
			public Piece(string code)
			{
				var kind = code.Length > 0 && char.IsLetter(code[0]) ? code[..1] : "";
				Kind = kind switch { "L" => EPiece.L, "R" => EPiece.R, "B" => EPiece.B, _ => EPiece.Std };
				Length = double.Parse(code[kind.Length..], CultureInfo.InvariantCulture);
				Finish = EFinish.None;
			}

			public double	Length	{ get; }
			public EPiece	Kind	{ get; }
			public EFinish	Finish	{ get; }

			/// <summary>The catalogue's article kind of the piece (0: not given)</summary>
			public int		WZGArt	{ get; }

			/// <summary>The piece is mounted turned round</summary>
			public bool		IsFlipped { get; set; }

			/// <summary>Tells apart custom pieces of one length and article (0: a catalogue piece)</summary>
			internal int	mCustomCounter;

			public readonly int CompareTo(Piece other) => Length.CompareTo(other.Length);

			public override string ToString() => (Kind is EPiece.L or EPiece.R or EPiece.B ? Kind.ToString() : "") + Length.ToString(CultureInfo.InvariantCulture);
		}

		protected BTool(string name) => Name = name;

		public string	Name		{ get; }
		public abstract EKind Kind	{ get; }
		public bool		IsUpper		=> Kind == EKind.Punch;

		/// <summary>Working height (mm)</summary>
		public float	Height		{ get; set; }

		/// <summary>The most force the tool takes (kN per metre of length)</summary>
		public double	MaxLoad		{ get; set; }

		/// <summary>Pieces in stock: length (mm) and count</summary>
		public SortedDictionary<int, int> Stock { get; } = new();

		/// <summary>The total length of the pieces in stock (mm)</summary>
		public int		InventoryLen => Stock.Sum(a => a.Key * a.Value);

		public override string ToString() => $"{Kind} {Name}";
	}

	/// <summary>An upper tool: its tip angle and radius and its body width (what a closing flange must clear).</summary>
	public sealed partial class BPunch : BTool
	{
		public BPunch(string name) : base(name) { }
		public override EKind Kind => EKind.Punch;

		/// <summary>Tip angle (degrees)</summary>
		public float	Angle		{ get; set; }
		public double	Radius		{ get; set; }
		/// <summary>Width of the punch body (mm)</summary>
		public double	Width		{ get; set; }
	}

	/// <summary>A lower tool: its V opening, V angle and shoulder radius.</summary>
	public sealed partial class BDie : BTool
	{
		public BDie(string name) : base(name) { }
		public override EKind Kind => EKind.Die;

		/// <summary>The V opening between the shoulders' tangent points (mm)</summary>
		public double	VWidth		{ get; set; }
		/// <summary>V angle (degrees)</summary>
		public double	Angle		{ get; set; }
		/// <summary>Shoulder radius</summary>
		public double	Radius		{ get; set; }
	}

	/// <summary>A piece set between the beam and a tool to raise it.</summary>
	public sealed partial class BAdapter : BTool
	{
		public BAdapter(string name) : base(name) { }
		public override EKind Kind => EKind.Adapter;
	}
}
