namespace Flux
{
	/// <summary>The CNC values of a bend's ram cycle and backgauge moves, as the per-bend table (BSheet) edits them:
	/// the ram's speeds (mm/s), heights (mm) and dwells (s), the safety method, the backgauge's speeds and moves. The
	/// values with a settings key are set at the site (a bend, else inherited from its technology and brake); the others
	/// are the bend's own, from the standard cycle (a brake's are its defaults, BendCAMSettings.OpDefault).</summary>
	public sealed partial class BendOpSettings(ISheafSite site) : Sheaf(site)
	{
		/// <summary>How much shorter than the bend the tools may be (mm; the bend may overhang them by half on each end)</summary>
		public double	BendToolShorterBy	{ get => Get<double>(SH.BendToolShorterBy); set => Set(SH.BendToolShorterBy, value); }

		/// <summary>Correction added to the programmed angle (degrees)</summary>
		public float	AngleCorrection		{ get; set; }
		public EBendSafety BendSafetyMethod { get => Get<EBendSafety>(SH.BendSafetyMethod); set => Set(SH.BendSafetyMethod, value); }
		public EFootSwitch FootSwitch		{ get; set; }

		/// <summary>Closing speed down to the mute point, its height over the sheet (mm)</summary>
		public float	RamVClosing			{ get; set; } = 200;
		public float	RamZSafety			{ get; set; } = 10;
		/// <summary>Speed from the mute point down to the sheet (pinch), the correction of the pinch point (mm) and the dwell there (s)</summary>
		public float	RamVPinch			{ get; set; } = 10;
		public float	RamPinchCorrect		{ get; set; }
		public float	RamPinchDelay		{ get; set; }
		/// <summary>Dwell at the bottom of the stroke (s)</summary>
		public float	RamBendDelay		{ get; set; }
		/// <summary>Decompression after the bend: by the controller (auto) or over RamZDecompress (mm) at RamVDecompress</summary>
		public bool		RamAutoDecompress	{ get => GetB(SH.RamAutoDecompress); set => Set(SH.RamAutoDecompress, value); }
		public float	RamZDecompress		{ get; set; } = 1;
		public float	RamVDecompress		{ get; set; } = 5;
		/// <summary>Opening speed</summary>
		public float	RamVOpen			{ get; set; } = 200;

		/// <summary>How the backgauge moves to its place; the fingers retract together; the wait before the step change (s)</summary>
		public EBGMovePath BGMovePath		{ get => Get<EBGMovePath>(SH.BendInitialMoveStrategy); set => Set(SH.BendInitialMoveStrategy, value); }
		public bool		BGParallelRetract	{ get; set; }
		public float	BGTransitionDelay	{ get; set; }
		/// <summary>The backgauge axes' speeds (1 the first finger's, 2 the second's)</summary>
		public float	BGXSpeed			{ get; set; } = 500;
		public float	BGY1Speed			{ get; set; } = 500;
		public float	BGY2Speed			{ get; set; } = 500;
		public float	BGZ1Speed			{ get; set; } = 200;
		public float	BGZ2Speed			{ get; set; } = 200;
	}
}
