namespace Flux
{
	/// <summary>A stack of separator sheets (cardboard, plastic) laid between layers of deposited parts: the sheet's
	/// outline and the stack's place.</summary>
	public partial class BSeparator : BCellItem
	{
		public BSeparator(string name, Vector3 size, Pline sheet = null) : base(name, size) => Sheet = sheet ?? Pline.MakeRectangle(0, 0, size.X, size.Y);

		/// <summary>The sheet's outline</summary>
		public Pline Sheet { get; }

		public static List<BSeparator> All { get; } = [new("Cardboard 1200x800", new(1200, 800, 600))];
	}
}
