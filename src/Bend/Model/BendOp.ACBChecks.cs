namespace Flux
{
	/// <summary>The angle control's checks of a bend, as its panel (ACBSettingsGlob) lists them.</summary>
	public partial class BendOp
	{
		/// <summary>The lasers measure this bend</summary>
		public bool UsingACBLaser => ACB.IsLaserActive;

		bool ACBOn => ACB.Mode != EACBMode.Off && Tech.BMachine?.HasAnyACB == true;
		ACBLaserDef Laser => Tech.BMachine?.ACBLaser;

		/// <summary>The mount whose punch carries the angle sensors (the first punch mount with a sensor pair)</summary>
		public BendMount SensorMount => PunchMounts.FirstOrDefault(a => a.SensorPair != null);

		/// <summary>The reference bend is missing or not made before this one</summary>
		public bool ErrACBReference => ACB.Mode == EACBMode.Reference && (ACB.RefBend < 0 || ACB.RefBend >= SeqNo);

		/// <summary>The lasers trace less of the bend than the edge margin (error) or a quarter of its length (warning)</summary>
		public bool ErrACBTraceLength => UsingACBLaser && ACB.GetTraceLength(-1) < Laser.EdgeMargin;
		public bool WarnACBTraceLength => UsingACBLaser && !ErrACBTraceLength && ACB.GetTraceLength(-1) < BendLength / 4;

		/// <summary>Only one laser measures the bend (its angle is not checked on both flanges)</summary>
		public bool WarnACBOneLaserUsed => UsingACBLaser && ACB.Lasers is not (ACBSettings.ELasers.Both or ACBSettings.ELasers.Front_Back or ACBSettings.ELasers.Back_Front);

		/// <summary>The flange is shorter than three sensors need (two still measure)</summary>
		public bool WarnACBFlange => ACBOn && FlangeSizes.Short < new BendCAMSettings(this).ACB3SensorLength;

		/// <summary>The included angle is outside what the angle control measures (30° to 178°)</summary>
		public bool WarnACBOffRange => ACBOn && ACB.Mode is EACBMode.Laser or EACBMode.Springback && (IntAngle * 180 / Math.PI) is < 30 or > 178;

		/// <summary>The sensor disks' pair cannot measure the bend's thickness or angle</summary>
		public bool ErrACBDiskOverload => ACB.System == EACBSystem.Disk && ACBOn && SensorMount?.SensorPair is { } p && p.CheckThicknessAndAngle(this).over;

		/// <summary>The sensor disks touch the flanges where a hole of the part lies (within the touch distance of the
		/// bend line, along the bend's span)</summary>
		public bool ErrACBHole
		{
			get
			{
				if (ACB.System != EACBSystem.Disk || !ACBOn || SensorMount?.SensorPair is not { } p || Tech.Dwg == null) return false;
				var o = Lines[0].Pts[0];
				var n = new Vector2(-Dir.Y, Dir.X);
				double touch = p.Spacing / 2 + BSensorPair.DiskDiameter / 2;
				var span = XFullSpan;
				var holes = Tech.Dwg.E2PlinesStd.Where(a => a.Pline.IsClosed).OrderByDescending(a => a.Pline.Bound.Area).Skip(1);
				return holes.Any(h => h.Pline.Nodes.Any(q => Math.Abs((q - o).Dot(n)) < touch && ToTableX(q) is var x && x > span.Min && x < span.Max));
			}
		}

		/// <summary>The flange rising toward a laser reaches into the laser's room (it hits the laser head)</summary>
		public bool ErrACBLaserCrash => UsingACBLaser && BoxHeight > Laser.Bound.ZMin + DieHeight && FlangeSizes.Long > Math.Min(-Laser.Bound.YMin, Laser.Bound.YMax);

		/// <summary>The sensor disks cannot sit on the flange (it is shorter than the pair needs at the angle)</summary>
		public bool ErrACBCrash => ACB.System == EACBSystem.Disk && ACBOn && SensorMount?.SensorPair is { } p && FlangeSizes.Short < p.GetFlange(IntAngle * 180 / Math.PI);

		/// <summary>The backgauge fingers stand within the laser's room behind the die</summary>
		public bool ErrBGACBCrash => UsingACBLaser && Gauges.Any(g => g.X < Laser.Bound.YMax);

		/// <summary>The gripper's hold point (from the bend line, in the part's frame on the brake) lies in the lasers'
		/// room in front of the die: the robot's wrist (over the laser height) or the gripper's jaws (below it) meet a laser</summary>
		public bool ErrRobotACBLaserCrash => GripInLaserRoom && GripperHoldXfm.DZ > Laser.Bound.ZMax;
		public bool ErrGripperACBLaserCrash => GripInLaserRoom && GripperHoldXfm.DZ <= Laser.Bound.ZMax;
		bool GripInLaserRoom => UsingACBLaser && Tech.Robotic && GripperPlane != null && BCellUtil.HoldFace(GripperHoldXfm) > 0 && GripperHoldXfm.DY < 0 && -GripperHoldXfm.DY < -Laser.Bound.YMin;

		/// <summary>The measures (1-based) where a flange of the part hides the laser (the flange rises over the laser's
		/// height at its place)</summary>
		public int[] ShadowedMeasurements
			=> !UsingACBLaser ? [] : Enumerable.Range(1, ACB.Measurements).Where(m => BoxHeight > Laser.Bound.ZMax && ACB.GetTraceLength(m) > 0 && FlangeSizes.Short > Laser.Bound.YMax).ToArray();
		public bool WarnACBLaserShadowed => ShadowedMeasurements.Length > 0;
	}
}
