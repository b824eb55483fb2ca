namespace Flux
{
	/// <summary>A flexible gripper with four arms A-D sliding along its X (Args [0..3], mm from its centre; arms B and C
	/// kept 80 mm apart), each carrying two cups pushed out along Y, one each way: Args [4 + 2n] (up to +A1's limit)
	/// and Args [5 + 2n] (down to A2's).</summary>
	public class BGripperM(string name, Vector3 size, IEnumerable<BCupGrip.CupPos> cups) : BFlexiGripper(name, size, cups)
	{
		/// <summary>The gripper with its cups (60 mm) at the default settings</summary>
		public BGripperM(string name, Vector3 size) : this(name, size, []) => UpdateCups(CupsAt(DefaultArgs));

		public override double[] DefaultArgs => [-350, -100, 100, 350, 150, -150, 150, -150, 150, -150, 150, -150];

		/// <summary>Cups A1, A2, B1... : arm n at its slide, its two cups at their stretches (one group per arm)</summary>
		public override IEnumerable<CupPos> CupsAt(double[] args)
			=> Enumerable.Range(0, 8).Select(i => new CupPos(new Point2(args[i / 2], args[4 + i]), 1, i / 2));

		/// <summary>Arms A-D sliding along X over their own ranges, each with stretches n1 (+Y, 0..300) and n2 (-Y, -300..0)</summary>
		protected override Mechanism MakeMech()
		{
			var root = new Mechanism(Name);
			(double Min, double Max)[] slides = [(-600, -100), (-350, 0), (0, 350), (100, 600)];
			for (int n = 0; n < 4; n++)
			{
				var name = ((char)('A' + n)).ToString();
				var arm = root.Add(Joint(name, Mechanism.EJoint.Linear, Vector3.XAxis, slides[n].Min, slides[n].Max));
				arm.Add(Joint(name + "1", Mechanism.EJoint.Linear, Vector3.YAxis, 0, 300));
				arm.Add(Joint(name + "2", Mechanism.EJoint.Linear, Vector3.YAxis, -300, 0));
			}
			return root;
		}
	}
}
