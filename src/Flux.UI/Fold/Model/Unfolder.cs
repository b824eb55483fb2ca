namespace Flux
{
	/// <summary>Lays a model flat (SheetUnfolder) and, when asked, marks each bend zone's limits: a line each side of
	/// the bend line, half the bend's flat width away, on the layer "bendlimit".</summary>
	public class Unfolder(Model3 model)
	{
		public bool AddBendLimitLines { get; set; }

		/// <summary>Makes the flat drawing; false (dwg null) if the model has no base plane</summary>
		public bool Process(out Drawing2 dwg, EDoFlags flags = EDoFlags.None)
		{
			dwg = SheetUnfolder.Unfold(model);
			if (dwg == null) return false;
			if (AddBendLimitLines)
			{
				var layer = new Layer2("bendlimit", Color32.Blue, ELType.Dashed, 0);
				dwg.Layers.Add(layer);
				foreach (var b in dwg.Entities.OfType<E2Bendline>().ToList())
				{
					if (b.Pts.Length < 2) continue;
					var d = (b.Pts[^1] - b.Pts[0]).Normalized();
					var off = new Vector2(-d.Y, d.X) * (b.FlatWidth / 2);
					foreach (var s in new[] { off, -off })
						dwg.Entities.Add(new E2Pline(Pline.MakeLine(b.Pts[0] + s, b.Pts[^1] + s)) { Layer = layer });
				}
			}
			return true;
		}
	}
}
