namespace Flux
{
	/// <summary>Writes a bending tool's profile (its cross-section, BTool.Shape) as a DXF drawing in mm, on the layer
	/// named after the tool's kind, so it can be opened and edited as a drawing.</summary>
	public sealed class BToolDXFWriter(BTool tool)
	{
		public BTool Tool => tool;

		public void Export(string file)
		{
			using var w = new StreamWriter(file);
			Write(w);
		}

		public void Write(TextWriter w)
		{
			string layer = tool.Kind.ToString();
			new DXFWriter(w, EUnit.Metric_mm).Write(tool.Shape.Select(p => (p, layer)), []);
		}
	}
}
