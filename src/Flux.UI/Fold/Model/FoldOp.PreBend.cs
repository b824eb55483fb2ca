namespace Flux
{
	public partial class FoldOp
	{
		/// <summary>The fold that pre-bent the bend this fold finishes (null if it is not a post-bend)</summary>
		public FoldOp PreBend { get; internal set; }

		/// <summary>The fold that finishes the bend this fold pre-bends (null if it is not pre-bent here)</summary>
		public FoldOp PostBend { get; internal set; }

		/// <summary>The bend's inside angle after the pre-bend stroke (radians; pi: flat): the share of the bend the
		/// first stroke makes, kept on the bend (FoldFlex.PhaseSplits)</summary>
		public double PrebendAngle
		{
			get => Math.PI - Math.Abs(Flex.Spine.Angle) * PreBendShare;
			set
			{
				double a = Math.Abs(Flex.Spine.Angle);
				if (a < 1e-9) return;
				Flexes[0].PhaseSplits = [Math.Clamp((Math.PI - value) / a, 0, 1)];
				ResetSteps();
				PreBend?.ResetSteps();
				PostBend?.ResetSteps();
				Tech.CodeDirty = true;
			}
		}

		/// <summary>The force per metre the blade presses with: its rated tonnage, less at low pressure</summary>
		public double LinearForce => Blade.Tonnage * (PressureMultiplier == false ? Tech.Settings.FoldLowPressure : 1);
	}
}
