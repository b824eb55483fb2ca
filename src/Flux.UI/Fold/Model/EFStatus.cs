namespace Flux
{
	/// <summary>What the checks of a fold stage found: the low 32 bits are errors, the high ones warnings and notes.</summary>
	[Flags]
	public enum EFStatus : long
	{
		None			= 0,
		Collision		= 1L << 0,
		OvertravelX		= 1L << 1,
		OvertravelY		= 1L << 2,
		OvertravelZ		= 1L << 3,
		Force			= 1L << 4,
		NoTool			= 1L << 5,
		GripperOvertravel = 1L << 6,
		TooLong			= 1L << 7,
		Explode			= 1L << 8,
		// warnings and notes
		Recenter		= 1L << 32,
		GripDirty		= 1L << 33,
		Meshing			= 1L << 34,
		ShortFlange		= 1L << 35,
	}

	public static class EFStatusExtensions
	{
		/// <summary>The mask of the error flags</summary>
		public const EFStatus Errors = (EFStatus) 0xFFFFFFFFL;

		/// <summary>Only the errors of the status</summary>
		public static EFStatus E(this EFStatus s) => s & Errors;

		/// <summary>Only the warnings of the status</summary>
		public static EFStatus W(this EFStatus s) => s & ~Errors;
	}
}
