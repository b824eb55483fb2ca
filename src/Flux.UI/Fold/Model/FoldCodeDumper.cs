using System.Xml.Linq;

namespace Flux
{
	/// <summary>Writes a fold program (as FoldProgram makes it) as readable text, one stage a line, for checking it.</summary>
	public class FoldCodeDumper(XDocument doc)
	{
		public void Dump(TextWriter w, FoldTech tech)
		{
			var root = doc.Root;
			w.WriteLine($"{root?.Name}: {string.Join(", ", root?.Attributes().Select(a => $"{a.Name}={a.Value}") ?? [])}");
			foreach (var e in root?.Elements() ?? [])
				w.WriteLine($"  {e.Name,-10} {string.Join("  ", e.Attributes().Select(a => $"{a.Name}={a.Value}"))} {e.Value}");
			w.WriteLine($"  ({tech.Stages.Length} stages, {tech.ErrorCount} with errors)");
		}
	}
}
