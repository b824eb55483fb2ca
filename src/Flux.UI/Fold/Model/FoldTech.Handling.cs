using Flux.Internal;

namespace Flux
{
	public partial class FoldTech
	{
		public double Thickness => Owner.Thickness;

		/// <summary>The centre the part is held at (model coordinates)</summary>
		public CoordSystem Center => Centering.Center;

		/// <summary>How the part is unloaded</summary>
		public FUnloadInfo UnloadInfo => mUnloadInfo ??= new(this);
		FUnloadInfo mUnloadInfo;

		/// <summary>The last side folded</summary>
		public FoldSection LastSection => UnskippedSections.LastOrDefault();

		/// <summary>The part's sides use grippers of two kinds, each at its own station of the gripper rail</summary>
		public bool HasTwoStations { get; set; }

		/// <summary>The pose of the part during fold seqNo made to the share lie</summary>
		public FPoseSheet CreatePoseSheet(int seqNo, double lie) => Pose(Ops[Math.Clamp(seqNo, 0, Ops.Count - 1)], lie);

		/// <summary>The frame shown as a number: the step of the stage shown plus the lie within it</summary>
		public double SimulateLie
		{
			get { var f = SimFrame; return f.Stage == null ? 0 : Math.Max(0, f.Stage.Steps.IndexOf(f.Step)) + f.Lie; }
			set
			{
				var st = SimStage;
				if (st == null || st.Steps.Count == 0) return;
				int i = Math.Clamp((int) Math.Floor(value), 0, st.Steps.Count - 1);
				SimFrame = new FSimFrame(st.Steps[i], value - i);
			}
		}

		/// <summary>Does the gripper leave the machine's reach at the lie of the step: too far back (top), or its pad
		/// past the left or right end of the table?</summary>
		public bool DoesGripperOvertravel(FoldStep step, double lie, out bool top, out bool left, out bool right)
		{
			top = left = right = false;
			if (step == null) return false;
			var op = step.Op ?? Ops.FirstOrDefault();
			if (op == null) return false;
			var p = step.GripperPosEx(lie);
			double half = FMachine.TableLength / 2, pad = op.Section.Gripper.HalfWidth;
			top = p.Y < op.Section.Gripper.FrontY - FMachine.TableLength - 1e-6;
			left = p.X - pad < -half - 1e-6;
			right = p.X + pad > half + 1e-6;
			return top || left || right;
		}

		/// <summary>The outline of the flat part's box</summary>
		public Pline PartBound => Owner.Dwg is { } d ? Pline.MakeRectangle(d.Bound) : new Pline();

		/// <summary>The outline of the base plane's box (base plane axes, as in the flat)</summary>
		public Pline BaseBound => Model?.Baseplane?.TrueShape.FirstOrDefault() is { } s ? Pline.MakeRectangle(s.Bound) : new Pline();

		/// <summary>The unskipped side brought to the blade by the turn theta (null if none)</summary>
		public FoldSection FindSection(double theta)
			=> UnskippedSections.FirstOrDefault(a => Math.Abs(Geo.NormalizeAngle(a.Centering.Theta - theta)) < 1e-3);

		/// <summary>Where the rotor can hold the part's hub (Y on the machine, mm): from the table's back to the blade line</summary>
		public DRange RotorYStroke => FMachine is FoldMachine7K k ? k.RotorY : new DRange(-FMachine.TableLength, 0);

		/// <summary>The turn between the part as drawn and as loaded (radians)</summary>
		public double GetRotazioneOffset() => Centering.Theta;
	}
}
