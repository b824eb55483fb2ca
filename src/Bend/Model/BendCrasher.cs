namespace Flux
{
	/// <summary>The collision tests of the bending simulation.</summary>
	public static class NBendCrash
	{
		[Flags]
		public enum ETest { None = 0, Gauges = 1 }
	}

	/// <summary>What the last test found: which fingers collide.</summary>
	public sealed class BCrashState(int fingers)
	{
		public bool[] Gauges { get; } = new bool[fingers];
	}

	/// <summary>Tests a frame of the simulation for collisions: a finger outside its travel, down in the die's opening
	/// (nearer the die centre than its safety depth, below the sheet's top) or overlapping the other finger.</summary>
	public sealed class BendCrasher(BendTech tech)
	{
		/// <summary>How near the die centre a finger may come below the sheet's top: half the die's V and its shoulder
		/// radius (three thicknesses without a die), and 5 mm</summary>
		public static double DieSafetyY(BendOp op) => (op.UsedDie is { } d ? d.VWidth / 2 + d.Radius : 3 * op.Thickness) + 5;

		/// <summary>Runs the tests at frame f and records the result in state (nothing collides outside a bend's frames)</summary>
		public void TestFrameSpecific(SFrame f, BCrashState state, NBendCrash.ETest tests)
		{
			Array.Clear(state.Gauges);
			if (!tests.HasFlag(NBendCrash.ETest.Gauges) || f.Stage < 0 || f.Stage >= tech.IStages.Length || tech.IStages[f.Stage] is not BendOp op)
				return;
			var g = op.Gauges;
			double safety = DieSafetyY(op);
			for (int n = 0; n < g.Length && n < state.Gauges.Length; n++)
			{
				var v = g[n].Vec;
				bool crash = !op.GetBGStrokeV(n).Contains((Point3)v)
						  || v.Y < safety && v.Z < op.Thickness;
				for (int m = 0; m < g.Length && !crash; m++)
					crash = m != n && Math.Abs(g[m].Vec.X - v.X) < BGSurfDef.Width;
				state.Gauges[n] = crash;
			}
		}
	}
}
