namespace Flux
{
	/// <summary>How a hem (a flange folded back flat on the sheet) is closed: the jaw's height over the table while
	/// it squeezes the hem, from flat (two sheets) to the hem as bent (two sheets round its inner radius).</summary>
	public class FHemData(FoldOp op)
	{
		public DRange JawZHemRange => new(2 * op.Flex.Thickness, 2 * (op.Flex.Thickness + op.Radius));
	}
}
