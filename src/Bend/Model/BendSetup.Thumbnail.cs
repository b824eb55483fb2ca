namespace Flux
{
	public partial class BendSetup
	{
		/// <summary>A picture of the setup: each mount as a bar along the table, punches above the dies</summary>
		public Figure MakeThumbnail(NPoint2 size, Color32 bg)
		{
			var bars = Mounts.Select(m => Pline.MakeRectangle(m.XSpan.Min, m.IsUpper ? 12 : 0, m.XSpan.Max, m.IsUpper ? 22 : 10));
			return Figure.Draw(bars, size, bg, Color32.Black);
		}
	}
}
