namespace Flux
{
	/// <summary>A moment of a simulation: the stage, the step within it and the lie within the step (0..1).</summary>
	public readonly struct SFrame : IEquatable<SFrame>
	{
		public SFrame(int stage, int step = 0, double lie = 0)
		{
			Stage	= stage;
			Step	= step;
			Lie		= lie;
		}

		/// <summary>The frame at a stage's index in its root (-1 if the stage is not in it)</summary>
		public SFrame(ISimStage stage, int step = 0, double lie = 0)
			: this(stage?.Root == null ? -1 : stage.Root.IStages.IndexOf(stage), step, lie) { }

		/// <summary>The frame at the first step of the stage that has the given phase (Step -1 if none)</summary>
		public SFrame(IBSimStage stage, EBPhase phase, double lie)
			: this(stage, FindStep(stage, phase), lie) { }

		public int		Stage	{ get; }
		public int		Step	{ get; }
		public double	Lie		{ get; }

		/// <summary>Interpolates between two poses at this frame's lie</summary>
		public double Lerp(double a, double b) => a + (b - a) * Lie;

		public bool Equals(SFrame o) => Stage == o.Stage && Step == o.Step && Lie == o.Lie;
		public override bool Equals(object obj) => obj is SFrame f && Equals(f);
		public override int GetHashCode() => HashCode.Combine(Stage, Step, Lie);
		public static bool operator ==(SFrame a, SFrame b) => a.Equals(b);
		public static bool operator !=(SFrame a, SFrame b) => !a.Equals(b);
		public override string ToString() => $"{Stage}.{Step}@{Lie:0.###}";

		static int FindStep(IBSimStage stage, EBPhase phase)
		{
			if (stage == null) return -1;
			var steps = stage.ISteps;
			for (int i = 0; i < steps.Length; i++)
				if (steps[i] is IBSimStep b && b.Phase == phase) return i;
			return -1;
		}
	}
}
