namespace Flux.Internal
{
	/// <summary>A hand-set step of a fold (FoldOp.ManualStep): from the start positions (those the step before ended
	/// at) one axis moves by the step's shift while the bend goes from FoldLie1 to the step's FoldLie.</summary>
	public class FSGeneric : FoldStep
	{
		public FSGeneric(FoldOp op, FoldOp.ManualStep step, FSGeneric prev) : base(op, EFPhase.Bending, 1, nameof(EFPhase.Closed))
		{
			Manual = step;
			FoldLie1 = prev?.FoldLie(1) ?? 0;
			Jaw1 = prev?.JawPos(1) ?? 0;
			Blade1 = prev?.BladePos(1) ?? Point3.Zero;
			Hub1 = prev?.HubPosition(1) ?? op.HubAt(FoldLie1);
		}

		public FoldOp.ManualStep Manual { get; }

		/// <summary>Where the step starts: the bend's lie, the jaw's height over the part, the blade's tip (Y across the
		/// bend line, Z up) and the part's hub</summary>
		public double FoldLie1 { get; set; }
		public double Jaw1 { get; set; }
		public Point3 Blade1 { get; set; }
		public CoordSystem Hub1 { get; set; }

		double Moved(FZCode.EAxis axis, double lie) => Manual.Axis == axis ? Manual.Shift * lie : 0;

		public override double FoldLie(double lie) => FoldLie1 + (Manual.FoldLie - FoldLie1) * lie;

		public double JawPos(double lie) => Jaw1 + Moved(FZCode.EAxis.X31, lie);

		public Point3 BladePos(double lie) => Blade1 + new Vector3(0, Moved(FZCode.EAxis.X73, lie), Moved(FZCode.EAxis.R73, lie));

		/// <summary>The start hub moved by the gripper (Y31 back is -Y, Z31a up) or the rotor (TC4X, -Y), with the bend
		/// made to the lie</summary>
		public override CoordSystem HubPosition(double lie)
		{
			var shift = new Vector3(0, -Moved(FZCode.EAxis.Y31, lie) - Moved(FZCode.EAxis.TC4X, lie), Moved(FZCode.EAxis.Z31a, lie));
			var bend = Op.HubAt(FoldLie(lie)).Org - Op.HubAt(FoldLie1).Org;
			return Hub1 * Matrix3.Translation(shift + bend);
		}
	}
}
