namespace Flux
{
	/// <summary>Separator sheets read from drawings.</summary>
	public partial class BSeparator
	{
		/// <summary>Reads a separator sheet from a drawing: its largest closed outline, moved to start at 0,0, named
		/// after the file and added to All (the stack as high as the first sheet's); the error message instead when the
		/// file has no closed outline</summary>
		public static (BSeparator Sheet, string Error) ImportFromDWG(string path)
		{
			var dwg = FX.LoadDrawing(path);
			var outline = dwg?.E2Plines.Select(a => a.Pline).Where(a => a.IsClosed).MaxBy(a => a.Area);
			if (outline == null || outline.Area <= 0) return (null, $"{Path.GetFileName(path)}: no closed outline");
			var b = outline.Bound;
			var sheet = outline.Move(-b.XMin, -b.YMin);
			var sep = new BSeparator(Path.GetFileNameWithoutExtension(path), new Vector3(b.Width, b.Height, All[0].Size.Z), sheet);
			All.Add(sep);
			return (sep, null);
		}
	}
}
