namespace Flux
{
	/// <summary>How the finished part leaves the machine: turned (RotAngle, about the given centres) or not, then
	/// carried forward to a final hub position (automatic, or the user's in manual mode), pushed back under the
	/// blade holder, or taken by the KB40 unloader to a lane.</summary>
	public class FUnloadInfo(FoldTech tech)
	{
		/// <summary>Depth of the table behind the blade line that the part is carried over (mm)</summary>
		public const double TableDepth = 1000;

		/// <summary>The turn of the part before it is carried off (radians)</summary>
		public double RotAngle
		{
			get => mRotAngle;
			set { mRotAngle = value; Changed(); }
		}
		double mRotAngle;
		public bool UsingRotation => Math.Abs(RotAngle) > 1e-6;

		/// <summary>The centre shifts (part axes) the turn starts and ends about</summary>
		public Vector2 InitialCenterShift
		{
			get => mInitialCenterShift;
			set { mInitialCenterShift = value; Changed(); }
		}
		Vector2 mInitialCenterShift;
		public Vector2 FinalCenterShift
		{
			get => mFinalCenterShift;
			set { mFinalCenterShift = value; Changed(); }
		}
		Vector2 mFinalCenterShift;

		public FRotatePlan Plan => new(RotAngle, InitialCenterShift, FinalCenterShift);

		/// <summary>The user sets the final position of the hub (HubYTarget)</summary>
		public bool ManualMode { get; set; }
		public double HubYTarget { get; set; } = double.NaN;

		/// <summary>The user turned off the push back</summary>
		public bool DisablePushback
		{
			get => mDisablePushback;
			set { mDisablePushback = value; Changed(); }
		}
		bool mDisablePushback;

		/// <summary>The KB40 unloader's lane</summary>
		public FZCode.EUnloadLane Lane { get; set; }

		/// <summary>Can the part be pushed back under the blade holder? (on a machine with a rotor, when the finished
		/// part is no higher than the blade clears)</summary>
		public bool CouldDoPushback => tech.Rotary && tech.LastValidOp is { } op && op.GetPoseSheet(1).Bound is var b
									   && b.ZMax - b.ZMin <= tech.FMachine.Settings.FoldMaxHeight + 1e-6;

		public bool CouldUseKB40 => tech.Settings.UsingKB40;

		/// <summary>The part's hub when the last fold is done</summary>
		public CoordSystem HubOne => tech.LastValidOp?.HubAt1 ?? CoordSystem.World;

		/// <summary>The hub after the turn: turned by RotAngle about the final centre</summary>
		public CoordSystem HubTwo
		{
			get
			{
				var h = HubOne;
				if (!UsingRotation) return h;
				var c = h.Org + h.VecX * FinalCenterShift.X + h.VecY * FinalCenterShift.Y;
				return h * Matrix3.Rotation(c, Vector3.ZAxis, RotAngle);
			}
		}

		/// <summary>The least Y the hub reaches: the part's back edge at the table's back</summary>
		public double HubYMin
		{
			get
			{
				var op = tech.LastValidOp;
				if (op == null) return -TableDepth;
				return -TableDepth + (HubTwo.Org.Y - FootprintAfterTurn(op).YMin);
			}
		}

		/// <summary>The hub where the part is left: the user's Y in manual mode (kept between HubYMin and where it
		/// starts), else 5 mm short of HubYMin</summary>
		public CoordSystem HubThree
		{
			get
			{
				var h = HubTwo;
				double min = HubYMin + 5, y = ManualMode && !double.IsNaN(HubYTarget) ? Math.Clamp(HubYTarget, Math.Min(min, h.Org.Y), h.Org.Y) : min;
				return h * Matrix3.Translation(new Vector3(0, y - h.Org.Y, 0));
			}
		}

		/// <summary>The part's box on the table after the turn (X the width, Y the depth; mm)</summary>
		public Point2f UnloadSize
		{
			get
			{
				var op = tech.LastValidOp;
				if (op == null) return new Point2f(0, 0);
				var b = FootprintAfterTurn(op);
				return new Point2f((float) (b.XMax - b.XMin), (float) (b.YMax - b.YMin));
			}
		}

		/// <summary>The unloading steps are made again and the program is to be written again</summary>
		void Changed()
		{
			tech.Unloading?.ResetSteps();
			tech.CodeDirty = true;
		}

		Bound3 FootprintAfterTurn(FoldOp op)
		{
			var b = op.GetPoseSheet(1).Bound;
			if (!UsingRotation) return b;
			var h = HubOne;
			var c = h.Org + h.VecX * FinalCenterShift.X + h.VecY * FinalCenterShift.Y;
			var m = Matrix3.Rotation(c, Vector3.ZAxis, RotAngle);
			return new Bound3(new[] { new Point3(b.XMin, b.YMin, b.ZMin), new Point3(b.XMax, b.YMin, b.ZMin), new Point3(b.XMin, b.YMax, b.ZMin), new Point3(b.XMax, b.YMax, b.ZMax) }.Select(p => p * m));
		}
	}
}
