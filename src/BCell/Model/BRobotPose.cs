using static System.Math;

namespace Flux
{
	/// <summary>A pose of the cell's robot: its axes X, A, B, C, D (see BRobotArm). Forward kinematics gives the wrist
	/// frame (Z along the forearm, X turned by the roll D from the arm plane's normal) and the tip frame (ToolLength on
	/// along Z). Inverse kinematics finds the axes for a wrist or tip frame: the frame's Z must lie in a vertical plane
	/// through the rail (its pitch is kept, its heading follows from the arm); of the two solutions (elbow up or down,
	/// arm facing +X or -X) it keeps the branch of this pose, its anchor.</summary>
	public sealed class BRobotPose
	{
		public BRobotPose(BRobotArm arm, params double[] axes)
		{
			Arm = arm;
			mAxes = axes.Length == 5 ? [.. axes] : throw new ArgumentException("a robot pose has 5 axes");
		}

		public BRobotArm Arm { get; }
		/// <summary>X (mm), A, B, C, D (degrees)</summary>
		public IReadOnlyList<double> Axes => mAxes;
		readonly double[] mAxes;
		/// <summary>How the robot moved to this pose (from the waypoint that set it)</summary>
		public EKinematic Kinematic { get; set; }

		/// <summary>The gripper's own axes at the pose: [0] the jaw sled's shift along the gripper's X (mm, negative: left)</summary>
		public double[] GripperArgs { get; set; } = [0];

		public BRobotPose Clone() => new(Arm, mAxes) { Kinematic = Kinematic, mBroken = mBroken, GripperArgs = GripperArgs, PartXfm = PartXfm, Hold = Hold, Grip = Grip };
		/// <summary>Where the held part is moved from its pose in the press (identity: the part lies in the press)</summary>
		public Matrix3 PartXfm { get; set; } = Matrix3.Identity;
		public BRobotPose WithAxes(IReadOnlyList<double> axes) => new(Arm, [.. axes]) { Kinematic = Kinematic, GripperArgs = GripperArgs };

		#region Forward kinematics
		/// <summary>The wrist frame: at the forearm's end, Z along the forearm</summary>
		public CoordSystem WristCS
		{
			get
			{
				double a = mAxes[1].D2R(), b = mAxes[2].D2R(), phi = (mAxes[2] + mAxes[3]).D2R(), d = mAxes[4].D2R();
				double r = Arm.UpperArm * Cos(b) + Arm.Forearm * Cos(phi);
				double h = Arm.UpperArm * Sin(b) + Arm.Forearm * Sin(phi);
				var org = new Point3(mAxes[0] + r * Cos(a), Arm.RailY + r * Sin(a), Arm.RailZ + h);
				var z = new Vector3(Cos(phi) * Cos(a), Cos(phi) * Sin(a), Sin(phi));
				var x0 = new Vector3(-Sin(a), Cos(a), 0);
				var y0 = z * x0;
				var x = x0 * Cos(d) + y0 * Sin(d);
				return new CoordSystem(org, x, z * x);
			}
		}
		/// <summary>The gripper's tip frame: ToolLength beyond the wrist</summary>
		public CoordSystem TipCS { get { var w = WristCS; return w.WithOrg(w.Org + w.VecZ * Arm.ToolLength); } }
		/// <summary>The gripper's hold on the part at the pose (its tip frame in the flat part's frame; null: none)</summary>
		public Matrix3 Hold { get; set; }
		/// <summary>What holds the part at the pose (a pickup or regrip; null: none)</summary>
		public IGripSource Grip { get; set; }
		/// <summary>The frame the part is held in: its gripped plane's handle at the pose (the flat part's frame without
		/// a plane, the tip frame without a hold)</summary>
		public CoordSystem HoldingCS => Hold == null ? TipCS : ((Grip?.HandleXfm ?? Matrix3.Identity) * Hold.GetInverse() * Matrix3.To(TipCS)).ToCS();
		public Point3	WristPt		=> WristCS.Org;
		public Vector3	WristVec	=> WristCS.VecZ;
		public Point3	TipPt		=> TipCS.Org;
		/// <summary>The gripper faces up (the wrist's Z points above level)</summary>
		public bool		WristUp		=> WristVec.Z > 1e-9;
		#endregion

		#region Inverse kinematics
		/// <summary>The pose with the tip at the frame (see WithWCS)</summary>
		public BRobotPose WithTipCS(CoordSystem tip) => WithWCS(tip.WithOrg(tip.Org - tip.VecZ * Arm.ToolLength));

		/// <summary>The pose with the wrist at the frame, on this pose's branch (elbow sign, arm facing +X or -X). When
		/// out of reach the result keeps this pose's axes and IsIKBroken is true.</summary>
		public BRobotPose WithWCS(CoordSystem wcs)
		{
			var z = wcs.VecZ;
			double phi = Asin(Clamp(z.Z, -1, 1));
			double l1 = Arm.UpperArm, l2 = Arm.Forearm;
			double h = wcs.Org.Z - Arm.RailZ, dy = wcs.Org.Y - Arm.RailY;
			// Elbow point E = W - l2 (cos φ, sin φ) in the arm plane (r, h); |E| = l1 fixes the reach r
			double eh = h - l2 * Sin(phi), disc = l1 * l1 - eh * eh;
			bool up = Cos(mAxes[2].D2R()) >= 0;	// the branch: the upper arm leaning out (or back) from the shoulder
			if (disc < 0 || Abs(dy) > l1 + l2) return Broken();
			double er = up ? Sqrt(disc) : -Sqrt(disc);
			double r = er + l2 * Cos(phi);
			if (Abs(r) < 1e-9 || Abs(dy) > Abs(r)) return Broken();
			// Heading: dy = r sin A; keep the side the arm faces (sign of cos A; an anchor facing straight across the
			// rail takes the side the wrist lies on), the other side when the kept one is past an axis limit
			double s = Asin(dy / r).R2D(), cosA = Cos(mAxes[1].D2R());
			bool plusX = Abs(cosA) < 1e-9 ? wcs.Org.X >= mAxes[0] : cosA > 0;
			var sides = new[] { plusX ? s : 180 - s, plusX ? 180 - s : s }.Select(h => Near(1, h)).ToArray();
			double a = sides.FirstOrDefault(h => Fits(1, h) && Fits(0, wcs.Org.X - r * Cos(h.D2R())), sides[0]);
			double x = wcs.Org.X - r * Cos(a.D2R());
			double b = Atan2(eh, er).R2D();
			double c = phi.R2D() - b;
			// Roll: the frame's X against the arm plane's normal
			var x0 = new Vector3(-Sin(a.D2R()), Cos(a.D2R()), 0);
			var zf = new Vector3(Cos(phi) * Cos(a.D2R()), Cos(phi) * Sin(a.D2R()), Sin(phi));
			var y0 = zf * x0;
			double d = Near(4, Atan2(wcs.VecX.Dot(y0), wcs.VecX.Dot(x0)).R2D());
			return new BRobotPose(Arm, x, a, b, Wrap(c, mAxes[3]), d) { Kinematic = Kinematic };

			// the angle of an axis nearest the anchor's, by whole turns within its limits when it can be
			double Near(int i, double v) { v = Wrap(v, mAxes[i]); return Fits(i, v) ? v : Fits(i, v - 360) ? v - 360 : Fits(i, v + 360) ? v + 360 : v; }
			bool Fits(int axis, double v) => Arm.Limits is not { Length: 5 } l || l[axis].Contains(v);
		}

		/// <summary>The angle (degrees) turned by whole turns nearest to the reference (so axes do not jump by 360°)</summary>
		static double Wrap(double deg, double near) => deg + 360 * Round((near - deg) / 360);

		/// <summary>Did the inverse kinematics that made this pose find no solution?</summary>
		public bool IsIKBroken() => mBroken;
		bool mBroken;
		/// <summary>This pose flagged as having no solution (its axes kept)</summary>
		public BRobotPose Broken() { var p = Clone(); p.mBroken = true; return p; }
		#endregion

		#region Limits, interpolation
		/// <summary>Is any axis outside its limit?</summary>
		public bool AnyOvertravel => Enumerable.Range(0, 5).Any(IsOvertravel);
		public bool IsOvertravel(int axis) => Arm.Limits is { Length: 5 } l && !l[axis].Contains(mAxes[axis]);

		/// <summary>The pose a lie (0..1) of the way to b: each axis evenly (Joint, Mirror), or the wrist on a straight
		/// line with its pitch and roll evened (Linear, b's kinematic), solved on this pose's branch. Into: a pose reused
		/// for the result.</summary>
		public BRobotPose Interpolate(BRobotPose b, double lie, ref BRobotPose into)
		{
			if (b.Kinematic == EKinematic.Linear && !IsIKBroken() && !b.IsIKBroken())
			{
				CoordSystem w0 = WristCS, w1 = b.WristCS;
				var org = w0.Org + (w1.Org - w0.Org) * lie;
				double p0 = Asin(Clamp(w0.VecZ.Z, -1, 1)), p1 = Asin(Clamp(w1.VecZ.Z, -1, 1)), phi = p0 + (p1 - p0) * lie;
				double d = mAxes[4] + (b.mAxes[4] - mAxes[4]) * lie;
				// the heading follows from the arm and the roll is set after: any frame with the pitch will do
				var dir = new Vector3(Cos(phi), 0, Sin(phi));
				var solved = WithWCS(new CoordSystem(org, Vector3.YAxis, dir * Vector3.YAxis));
				if (!solved.IsIKBroken())
				{
					var ax = solved.mAxes.ToArray();
					ax[4] = d;
					into = new BRobotPose(Arm, ax) { Kinematic = b.Kinematic, GripperArgs = lie < 1 ? GripperArgs : b.GripperArgs, Hold = lie < 1 ? Hold : b.Hold, Grip = lie < 1 ? Grip : b.Grip };
					return into;
				}
			}
			var axes = new double[5];
			for (int i = 0; i < 5; i++) axes[i] = mAxes[i] + (b.mAxes[i] - mAxes[i]) * lie;
			into = new BRobotPose(Arm, axes) { Kinematic = b.Kinematic, GripperArgs = lie < 1 ? GripperArgs : b.GripperArgs, Hold = lie < 1 ? Hold : b.Hold, Grip = lie < 1 ? Grip : b.Grip };
			return into;
		}

		/// <summary>The direction the gripper is pushed to nudge the part along the tool axis's horizontal heading</summary>
		public Vector3 GetGripperAdjustDir()
		{
			var z = TipCS.VecZ;
			var flat = new Vector3(z.X, z.Y, 0);
			return flat.IsZero ? TipCS.VecX : flat.Normalized();
		}

		/// <summary>A direction of the cell (dir) as seen from the frame the part is held in (the hold moves in it)</summary>
		public Vector3 GetGripperAdjustDir(Vector3 dir)
		{
			var t = HoldingCS;
			return new Vector3(dir.Dot(t.VecX), dir.Dot(t.VecY), dir.Dot(t.VecZ));
		}
		#endregion

		public override string ToString() => string.Join(", ", mAxes.Select(a => a.ToS(1)));
	}
}
