namespace Flux.Internal
{
	/// <summary>A step of a fold stage: its phase, how long it plays, how far the stage's fold is bent over it and
	/// how the part moves on the table during it.</summary>
	public partial class FoldStep : ISimStep
	{
		/// <summary>A step taking count times the machine's time for the tag (the phase's name unless given)</summary>
		public FoldStep(FSimStage stage, EFPhase phase, double count = 1, string tag = null)
		{
			Stage = stage;
			Phase = phase;
			Count = count;
			Tag = tag ?? phase.ToString();
		}

		public FSimStage Stage { get; }
		public FoldOp Op => Stage.Op;
		public EFPhase Phase { get; }

		/// <summary>What the step's time is counted in (a key of FoldMachine.TimingDict) and how many</summary>
		public string Tag { get; }
		public double Count { get; }

		public double Duration => Stage.Tech.FMachine.TimingDict.GetValueOrDefault(Tag) * Count;

		public EXferFn XferFn => Phase is EFPhase.Bending or EFPhase.PreBend or EFPhase.Rotate ? EXferFn.Ease : EXferFn.Linear;

		public string Describe(double lie) => Phase == EFPhase.Bending && Stage is FoldOp op
			? $"{Phase} {op.Angle.R2D() * FoldLie(lie):0.#}°" : Phase.ToString();

		/// <summary>How far the stage's fold is made (0 flat, 1 done) at the lie of this step: before the bending
		/// flat, during it by the lie, after it done (a pre-bend stops at its share)</summary>
		public virtual double FoldLie(double lie)
		{
			if (Stage is not FoldOp op) return 0;
			int i = op.Steps.IndexOf(this);
			int pre = op.Steps.IndexOf(op[EFPhase.PreBend]), bend = op.Steps.IndexOf(op[EFPhase.Bending]);
			double share = op.PreBendShare;
			if (i == bend) return share + (1 - share) * lie;
			if (i == pre) return share * lie;
			if (pre >= 0 && i > pre && i < bend) return share;
			if (bend < 0) return pre >= 0 && i > pre ? share : 0;
			return i > bend ? 1 : op.PreBend != null ? share : 0;
		}

		/// <summary>The part's move on the table at the lie of this step (applied after its placement on the machine):
		/// sliding in while loaded, turning while rotated, sliding out while unloaded</summary>
		public Matrix3 PartShiftEx(double lie)
		{
			const double slide = 500;
			return (Stage, Phase) switch
			{
				(FLoadStage, EFPhase.Placement) => Matrix3.Translation(new Vector3(0, -slide * (1 - lie), 0)),
				(FRotateStage r, EFPhase.Rotate) => Matrix3.Rotation(EAxis.Z, -r.Angle * (1 - lie)),
				(FRotateStage r, EFPhase.Release) => Matrix3.Rotation(EAxis.Z, -r.Angle),
				(FUnloadStage, EFPhase.UnloadHorizontal) => Matrix3.Translation(new Vector3(0, -slide * lie, 0)),
				(FUnloadStage, EFPhase.UnloadComplete) => Matrix3.Translation(new Vector3(0, -slide, 0)),
				_ => Matrix3.Identity,
			};
		}

		/// <summary>The stage's tag and the phase, the blade's strokes named as folds ("1:PreFold", "1:Fold")</summary>
		public override string ToString() => $"{Stage.NavTag}:{Phase switch { EFPhase.PreBend => "PreFold", EFPhase.Bending => "Fold", var p => p.ToString() }}";
	}
}
