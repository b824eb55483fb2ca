using System.Globalization;
using System.Xml.Linq;

namespace Flux
{
	/// <summary>The fold program in its plain form: an XML document listing the part, the tools, then each stage in
	/// order (loading, each side's turn and folds, unloading), the KB40 loader's stacks to output when the machine uses
	/// it. The machine's controller reads it; nothing here talks to it.</summary>
	public static class FoldProgram
	{
		public static XDocument Make(FoldTech tech)
		{
			static string N(double d) => d.ToString("0.###", CultureInfo.InvariantCulture);
			var mc = tech.FMachine;
			var root = new XElement("FoldProgram",
				new XAttribute("Machine", mc.Id ?? ""),
				new XAttribute("Part", tech.Owner.DisplayName),
				new XAttribute("Material", tech.Owner.MatlName ?? ""),
				new XAttribute("Thickness", N(tech.Owner.Thickness)),
				new XElement("Tools",
					new XAttribute("UpperJaw", mc.MCConfig.FUpperJaw),
					new XAttribute("ENW", tech.ENWToolName ?? "")));
			foreach (var st in tech.Stages)
				root.Add(st switch
				{
					FLoadStage => new XElement("Load", new XAttribute("Theta", N(tech.Centering.Theta * 180 / Math.PI))),
					FRotateStage r => new XElement("Rotate", new XAttribute("Angle", N(r.Angle * 180 / Math.PI)), new XAttribute("Side", r.To.Name)),
					FoldOp op => new XElement("Fold",
						new XAttribute("Seq", op.SeqNo + 1),
						new XAttribute("Side", op.Section.Name),
						new XAttribute("Angle", N(op.Angle.R2D())),
						new XAttribute("Radius", N(op.Radius)),
						new XAttribute("Length", N(op.Length)),
						new XAttribute("Jaw", N(tech.ENWLengthOf(op.Section))),
						new XAttribute("PreBend", N(op.PreBendShare))),
					_ => new XElement("Unload"),
				});
			if (tech.QPallet is { } pallet)
				root.Add(new XElement("KB40", pallet.Parts.Where(d => d.OutputXML == -1 ? d.State == KB40Pallet.EState.Ready : d.OutputXML == 1)
														  .Select(d => new XElement("Stack", d.Values.Select(v => new XAttribute(v.Name, v.Text))))));
			root.Add(new XElement("CycleTime", N(FTimeComputer.GetTotal(tech))));
			return new XDocument(root);
		}
	}
}
