namespace Flux
{
	public partial class FoldSection
	{
		/// <summary>The gripper the side is held with (the machine's first unless chosen)</summary>
		public EFGripper GripperKind
		{
			get => mGripperKind ?? FTech.FMachine.MCConfig.FGrippers.FirstOrDefault();
			set => mGripperKind = value;
		}
		EFGripper? mGripperKind;

		public FGripper Gripper => FTech.FMachine.Grippers.FirstOrDefault(a => a.Kind == GripperKind) ?? new FGripper(GripperKind);

		/// <summary>How the side is held: a gripper surface, or (on a machine with a rotor) the rotor</summary>
		public FZCode.EGrip GripType
		{
			get => mGripType ?? Gripper.SuggestedGripType;
			set { mGripType = value; FTech.CodeDirty = true; }
		}
		FZCode.EGrip? mGripType;

		/// <summary>Can the side be held by the rotor instead of the gripper? (only on a machine with a rotor)</summary>
		public bool HandlingSwitchable => FTech.Rotary;

		/// <summary>Is the part held by the rotor for this side?</summary>
		public bool HoldWithRotor => GripType >= FZCode.EGrip.Handling;

		/// <summary>Where the gripper holds the part for this side (machine coordinates); Nil: in front of the hub</summary>
		public Point3 GripPos { get; private set; } = Point3.Nil;

		/// <summary>Sets where the gripper holds the side (Nil: back to the default); byUser keeps it when the tooling is made again</summary>
		public void ResetGripPosition(Point3 pos, bool byUser)
		{
			GripPos = pos;
			GripPosByUser = byUser && !pos.IsNil;
			foreach (var op in Ops) op.Dirty(EFStatus.GripDirty);
		}
		public bool GripPosByUser { get; private set; }

		/// <summary>The gripper's pad reaches past the base: a magnet or vacuum pad holds weakly</summary>
		public bool WarnWeakGrip
		{
			get
			{
				if (GripType is not (FZCode.EGrip.Magnet or FZCode.EGrip.Vacuum)) return false;
				var b = FTech.Model?.Baseplane?.TrueShape.FirstOrDefault()?.Bound;
				return b is { } bnd && Math.Min(bnd.Width, bnd.Height) < 2 * Gripper.HalfWidth;
			}
		}

		/// <summary>A fold of the side closes past the vertical: the part cannot slide off the gripper and is taken out by hand</summary>
		public bool NeedsManualExtract => Ops.Any(a => !a.IsSkipped && Math.Abs(a.Angle) > Math.PI / 2 + 1e-6);

		/// <summary>The side has down folds: the gripper lifts the part before it is turned or unloaded</summary>
		public bool NeedsGripperLift => Ops.Any(a => !a.IsSkipped && a.IsDownFold);

		/// <summary>How far the gripper pushes the part in before this side (mm)</summary>
		public double DYPushIn { get; set; }

		/// <summary>The direction the side faces on the machine (radians): the turn of its centring</summary>
		public double Heading => Centering.Theta;

		/// <summary>The rotation centre's shift for the side (see FSideCentering.CenterShift)</summary>
		public Vector2 CenterShift
		{
			get => Centering.CenterShift;
			set { Centering.CenterShift = value; FTech.CodeDirty = true; }
		}

		/// <summary>The half turn to this side stops at the side's intermediate centre</summary>
		public bool UseInterCenter { get; set; }

		/// <summary>The unskipped side folded before this one (null for the first)</summary>
		public FoldSection PrevSide => FTech.UnskippedSections.TakeWhile(a => a != this).LastOrDefault();

		/// <summary>The side turns about another centre than the side before (its shift, brought to this side's axes, differs)</summary>
		public bool RotCenterDifferent
		{
			get
			{
				var p = PrevSide;
				return p != null && (p.CenterShift.Rotated(Heading - p.Heading) - CenterShift).Length > 1;
			}
		}

		/// <summary>A half turn about a moved centre is made as two turns (the rotor cannot move the centre while turning half way)</summary>
		public bool NeedsTwoRotations => RotCenterDifferent && Math.Abs(TurnFromPrevious) > 3 * Math.PI / 4;
	}
}
