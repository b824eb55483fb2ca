namespace Flux
{
	public partial class FoldOp
	{
		/// <summary>The part's hub (its centre, in the base plane's axes) on the machine at the start of the fold</summary>
		public CoordSystem HubAt0 => HubAt(0);

		/// <summary>The part's hub on the machine when the fold is done</summary>
		public CoordSystem HubAt1 => HubAt(1);

		internal CoordSystem HubAt(double lie) => Tech.Center * GetPoseSheet(lie)[Tech.Model.Baseplane].XfmToMC;

		/// <summary>The first fold made on its side</summary>
		public bool IsSectionStart => Section.Ops.FirstOrDefault(a => !a.IsSkipped) == this;

		/// <summary>The last fold made on its side</summary>
		public bool IsSectionEnd => Section.Ops.LastOrDefault(a => !a.IsSkipped) == this;

		/// <summary>Is the part held by the rotor during the fold?</summary>
		public bool HoldWithRotor => Section.HoldWithRotor;

		/// <summary>Where the gripper holds the part during the fold (machine coordinates): as set on the side, else on
		/// the table in line with the hub, at the gripper's reach</summary>
		public Point3 GripperPos
		{
			get
			{
				var p = Section.GripPos;
				if (!p.IsNil) return p;
				var hub = HubAt0.Org;
				return new Point3(hub.X, Math.Max(hub.Y, Section.Gripper.FrontY - Tech.FMachine.TableLength), 0);
			}
		}

		/// <summary>The stretch of the table (x on the machine) the bend covers</summary>
		public DRange XSpanMC
		{
			get
			{
				var xfm = GetPoseSheet(0)[Flex].XfmToMC;
				double a = (Flex.Socket.Org * xfm).X, b = ((Flex.Socket.Org + Flex.Socket.VecX * Flex.Length) * xfm).X;
				return new DRange(Math.Min(a, b), Math.Max(a, b));
			}
		}

		/// <summary>Marks findings to be checked again (the program must be written again)</summary>
		public void Dirty(EFStatus flags)
		{
			RawState |= flags & ~EFStatusExtensions.Errors;
			Tech.CodeDirty = true;
		}
	}
}
