namespace Flux
{
	/// <summary>Where a pair of gauges touches the part: the part's turn on the table (Theta) and the left and right
	/// gauges (machine coordinates; the left one at negative x). Normal gauges touch a straight edge; Corner gauges
	/// touch the two ends of an edge too short for the gauges' spread.</summary>
	public class FoldGaugePos
	{
		public enum EKind { Normal, Corner }

		public FoldGaugePos(FLoadStage load, double theta, Point2 left, Point2 right, bool normal)
			: this(load, theta, left.ToPoint3(), right.ToPoint3(), normal ? EKind.Normal : EKind.Corner) { }

		/// <summary>A gauge's place (machine coordinates): as a 3D point, or on the table's plane (x, y)</summary>
		public readonly record struct Pt(double X, double Y, double Z)
		{
			public Point2 HMirror() => new(-X, Y);
			public static implicit operator Point3(Pt p) => new(p.X, p.Y, p.Z);
			public static implicit operator Pt(Point3 p) => new(p.X, p.Y, p.Z);
			public static implicit operator Point2(Pt p) => new(p.X, p.Y);
		}

		public FoldGaugePos(FLoadStage load, double theta, Point3 left, Point3 right, EKind kind)
		{
			Load = load;
			Theta = theta;
			Left = left;
			Right = right;
			Kind = kind;
		}

		/// <summary>The loading the gauges serve (null for the back gauges of a side)</summary>
		public FLoadStage Load { get; }
		public double Theta { get; }
		public Pt Left { get; }
		public Pt Right { get; }
		public EKind Kind { get; }

		/// <summary>The same gauging with the gauges moved</summary>
		public FoldGaugePos WithPos(Point3 left, Point3 right) => new(Load, Theta, left, right, Kind);

		/// <summary>The gauges' spread (mm)</summary>
		public double Spread => Right.X - Left.X;
	}
}
