namespace Flux
{
	public partial class BendMachine
	{
		/// <summary>The post-processor the programs are written for: the control's name in capitals, spaces as
		/// underscores ("TRUBEND_8..." for a TruBend 8000)</summary>
		public string EPost => (NCName ?? "").Trim().ToUpperInvariant().Replace(' ', '_');

		/// <summary>The angle-control lasers (as the panel names them)</summary>
		public ACBLaserDef ACB => ACBLaser;

		/// <summary>The lasers stand at fixed places (they do not move along the table)</summary>
		public bool HasFixedLaser { get; set; }

		/// <summary>The punches carry sensor disks (classic or wireless angle control)</summary>
		public bool HasACBDisk => HasACBClassic || HasACBWireless;

		/// <summary>The laser control offers where the lasers are prepared (measure position, fixed or the user's)</summary>
		public bool HasLCBVariants { get; set; }
	}
}
