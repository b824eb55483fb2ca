namespace Flux
{
	/// <summary>A flexible gripper with four swinging arms A-D, a cup at each arm's end: Args [1..4] turn each arm
	/// from its middle angle (45° + 90° n), Args [5..8] push its cup out along it (mm); [0] is unused.</summary>
	public class BGripperS(string name, Vector3 size, IEnumerable<BCupGrip.CupPos> cups) : BFlexiGripper(name, size, cups)
	{
		/// <summary>The gripper with its cups (60 mm) at the default settings</summary>
		public BGripperS(string name, Vector3 size) : this(name, size, []) => UpdateCups(CupsAt(DefaultArgs));

		public override double[] DefaultArgs => [0, 0, 0, 0, 0, 0, 0, 0, 0];

		/// <summary>The cup of arm n 150 mm out from the centre plus its push, along the arm turned from its middle angle</summary>
		public override IEnumerable<CupPos> CupsAt(double[] args)
			=> Enumerable.Range(0, 4).Select(n => ((45 + 90 * n + args[1 + n]) * Math.PI / 180, 150 + args[5 + n]))
				.Select((a, n) => new CupPos(new Point2(a.Item2 * Math.Cos(a.Item1), a.Item2 * Math.Sin(a.Item1)), 1, n));

		/// <summary>Arm settings by preset name: the turns of arms A-D (degrees from their middle angles, within ±40),
		/// then their cups' pushes (mm, within ±130)</summary>
		public static Dictionary<string, int[]> Presets { get; } = new()
		{
			["Small"]		= [0, 0, 0, 0, -100, -100, -100, -100],
			["Large"]		= [0, 0, 0, 0, 130, 130, 130, 130],
			["Wide"]		= [-35, 35, -35, 35, 100, 100, 100, 100],
			["HRow"]		= [-40, 40, -40, 40, 0, 0, 0, 0],
			["Separator"]	= [0, 0, 0, 0, -50, -50, -50, -50],
		};

		/// <summary>Arms A-D turning about Z by ±40° from their middle angles, each with its cup sliding ±130 mm along it (A1...)</summary>
		protected override Mechanism MakeMech()
		{
			var root = new Mechanism(Name);
			for (int n = 0; n < 4; n++)
			{
				var name = ((char)('A' + n)).ToString();
				double a = (45 + 90 * n) * Math.PI / 180;
				var arm = root.Add(Joint(name, Mechanism.EJoint.Rotary, Vector3.ZAxis, -40 * Math.PI / 180, 40 * Math.PI / 180));
				arm.Add(Joint(name + "1", Mechanism.EJoint.Linear, new Vector3(Math.Cos(a), Math.Sin(a), 0), -130, 130));
			}
			return root;
		}
	}
}
