namespace Flux
{
	public partial class FLoadStage
	{
		/// <summary>The back gauges the part is pushed against at loading: as set, else placed at the back gauging turn</summary>
		public FoldGaugePos BackGauge
		{
			get
			{
				if (mBack == null)
				{
					mBack = new FoldGaugePos(this, Tech.Centering.BackGaugingTheta, Point3.Nil, Point3.Nil, FoldGaugePos.EKind.Normal);
					mQuiet = true;
					try { Tech.BGPlacer.Place(this, 0); }
					finally { mQuiet = false; }
				}
				return mBack;
			}
			set { mBack = value; Tech.Centering.BackGaugingTheta = value.Theta; GaugesChanged(); }
		}
		FoldGaugePos mBack;

		/// <summary>The front gauges the part is pushed against at loading: as set, else placed at the gauging turn</summary>
		public FoldGaugePos FrontGauge
		{
			get
			{
				if (mFront == null)
				{
					mQuiet = true;
					try { new FoldFGPlacer(Tech).Apply(Tech.Centering.GaugingTheta); }
					finally { mQuiet = false; }
				}
				return mFront;
			}
			set { mFront = value; GaugesChanged(); }
		}
		FoldGaugePos mFront;

		/// <summary>Turns the part to theta for the back gauges and places them again</summary>
		public void SetBackGaugeTheta(double theta)
		{
			mBack = new FoldGaugePos(this, theta, Point3.Nil, Point3.Nil, FoldGaugePos.EKind.Normal);
			Tech.Centering.BackGaugingTheta = theta;
			Tech.BGPlacer.Place(this, 0);
			GaugesChanged();
		}

		/// <summary>The turn the KB40 loader stacks the part at</summary>
		public double KB40StackTheta
		{
			get => Tech.Centering.KB40StackTheta;
			set { Tech.Centering.KB40StackTheta = value; GaugesChanged(); }
		}

		/// <summary>The turn of the first side folded</summary>
		public double FirstSideTheta => Tech.UnskippedSections.FirstOrDefault()?.Centering.Theta ?? 0;

		/// <summary>The part's turn from the loading (back gauges) to the first side</summary>
		public FRotatePlan Plan
		{
			get
			{
				var first = Tech.UnskippedSections.FirstOrDefault();
				double angle = Geo.NormalizeAngle(FirstSideTheta - BackGauge.Theta + Math.PI) - Math.PI;
				return new FRotatePlan(angle, Vector2.Zero, first?.CenterShift ?? Vector2.Zero, first is { UseInterCenter: true } ? first.Centering.InterCenter : null);
			}
		}

		/// <summary>The gripper runs past its stroke where it grips the part</summary>
		public bool ErrGripperOverrun => this[EFPhase.Grip] is { } step && Tech.DoesGripperOvertravel(step, 1, out _, out _, out _);

		/// <summary>The rear pliers can take the part: the machine has front gauges and they touch a straight edge</summary>
		public bool CanUseRearPliers() => Tech.FMachine.HasFrontGauge && FrontGauge.Kind == FoldGaugePos.EKind.Normal;

		/// <summary>The vacuum pickup can take the part: its base is as wide as the gripper's pad</summary>
		public bool CanUseVacuumPickup
		{
			get
			{
				var b = Tech.Model?.Baseplane?.TrueShape.FirstOrDefault()?.Bound;
				var g = Tech.UnskippedSections.FirstOrDefault()?.Gripper;
				return b is { } bnd && g != null && Math.Min(bnd.Width, bnd.Height) >= 2 * g.HalfWidth;
			}
		}

		/// <summary>The vacuum pickup is preferred where both can take the part</summary>
		public bool PreferVacuumPickup { get => mPreferVacuum; set { mPreferVacuum = value; GaugesChanged(); } }
		bool mPreferVacuum;

		/// <summary>The part is taken by the rear pliers (not the vacuum pickup)</summary>
		public bool UseRearPliers() => CanUseRearPliers() && !(PreferVacuumPickup && CanUseVacuumPickup);

		/// <summary>The gauges are being placed the first time they are asked for: nothing changes for the stage</summary>
		bool mQuiet;

		void GaugesChanged()
		{
			if (mQuiet) return;
			ResetSteps();
			Tech.CodeDirty = true;
		}
	}
}
