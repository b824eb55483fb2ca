namespace Flux
{
	public partial class BendOp
	{
		/// <summary>The bends of the part's 3D model that this stroke makes (those folded from its bend lines)</summary>
		public E3Flex[] Flexes
			=> Tech.Model?.Flexes.Where(f => f.BendlineUID != 0 && Lines.Any(l => l.UID == f.BendlineUID)).ToArray() ?? [];
	}
}
