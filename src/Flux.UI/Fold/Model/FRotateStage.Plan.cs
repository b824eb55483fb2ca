namespace Flux
{
	public partial class FRotateStage
	{
		/// <summary>The side folded before the turn</summary>
		public FoldSection Prev => From;

		/// <summary>The side folded after the turn</summary>
		public FoldSection Next => To;

		/// <summary>How the part is turned: from the centre of the side before to that of the side after, through the
		/// intermediate centre when the side asks for it</summary>
		public FRotatePlan Plan => new(Angle, From.CenterShift.Rotated(To.Heading - From.Heading), To.CenterShift,
									   To.UseInterCenter ? To.Centering.InterCenter : null);
	}
}
