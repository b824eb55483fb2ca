namespace Flux
{
	/// <summary>A side of the part as the panel bender folds it: the bends leaving one edge of the base plane (and the
	/// bends further out on their flanges), folded in one go with that edge at the blade. A side is named by a letter
	/// for its edge (A, B, ... round the base) and a number when the edge holds several sides.</summary>
	public partial class FoldSection
	{
		internal FoldSection(FoldTech tech, string name, double theta, Point2 a, Point2 b)
		{
			FTech = tech;
			Name = name;
			Theta = theta;
			A = a;
			B = b;
			Centering = new FSideCentering(this);
		}

		public FoldTech FTech { get; }
		public string Name { get; internal set; }

		/// <summary>The direction (radians, in the base plane) the side's flanges leave the base in</summary>
		public double Theta { get; }

		/// <summary>The ends of the side's edge on the base plane (base plane coordinates)</summary>
		public Point2 A { get; }
		public Point2 B { get; }

		/// <summary>The side's direction as a quarter turn from the front (0 front, 1 right, 2 back, 3 left; -1 if
		/// the side is not square to the base's axes)</summary>
		public int CardinalDir
		{
			get
			{
				double q = (Geo.NormalizeAngle(Theta + Math.PI / 2) + 2 * Math.PI) % (2 * Math.PI) / (Math.PI / 2);
				int n = (int) Math.Round(q);
				return Math.Abs(q - n) < 0.01 ? n % 4 : -1;
			}
		}

		/// <summary>The folds of the side in the order they are made (setting them makes the stages again)</summary>
		public List<FoldOp> Ops { get => mOps; set { mOps = value ?? []; FTech.Rebuild(); } }
		List<FoldOp> mOps = [];

		/// <summary>True when every fold of the side is skipped</summary>
		public bool IsSkipped => Ops.All(a => a.IsSkipped);

		/// <summary>The side is folded with the part turned over (its up folds become down folds)</summary>
		public bool Flipped { get; internal set; }

		/// <summary>The plane the gripper holds (the base plane)</summary>
		public E3Plane GripPlane => FTech.Model.Baseplane;

		/// <summary>Where the part is centred and how it is turned for this side</summary>
		public FSideCentering Centering { get; }

		/// <summary>Length of the side's edge</summary>
		public double Length => A.DistTo(B);

		/// <summary>The part's turn from the side before (radians, 0 for the first side)</summary>
		public double TurnFromPrevious
		{
			get
			{
				var prev = FTech.UnskippedSections.TakeWhile(a => a != this).LastOrDefault();
				return prev == null ? 0 : Geo.NormalizeAngle(Centering.Theta - prev.Centering.Theta + Math.PI) - Math.PI;
			}
		}

		public override string ToString() => Name;
	}
}
