using System.Runtime.CompilerServices;

namespace Flux
{
    public partial class CLGroup
    {
        /// <summary>Two of the part side by side on its longest straight outer edge (the second turned half round about
        /// the edge's middle), the shared edge cut once and the outline of the pair round both; null when the part has
        /// not one outer contour with a straight edge or the two would overlap. Kept while the part and configuration do.</summary>
        public static CLGroup Pair(Part part, CutConfig config)
        {
            if (sPairs.TryGetValue(part, out var cl) && cl.Config == config)
                return cl;
            var outers = part.Dwg?.OuterPlinesStd.ToList() ?? [];
            var edge = outers.Count == 1 ? outers[0].Segs.Where(s => !s.IsCurved).MaxBy(s => s.Length) : default;
            if (outers.Count != 1 || edge.Length <= 0)
                return null;
            var turn = Matrix2.Rotation(edge.Midpoint, Math.PI);
            var island = PlineBoolean.DoOperation(PlineBoolean.EOp.Union, [outers[0], outers[0].Xformed(turn)]).ToList();
            if (island.Count != 1 || new Outline(outers[0]).Overlaps(new Outline(outers[0].Xformed(turn))))
                return null;
            var dwg = new Drawing2 { Owner = part };
            var outline = new E2Pline(island[0]);
            var common = new E2Pline(Pline.MakeLine(edge.A, edge.B));
            dwg.Entities.AddM(outline, common);
            foreach (var hole in part.Dwg.E2PlinesStd.Select(a => a.Pline).Where(a => a != outers[0]))
                dwg.Entities.AddM(new E2Pline(hole.Clone()), new E2Pline(hole.Xformed(turn)));
            cl = new CLGroup(dwg, config) { PartCount = 2 };
            var cut = new CLLaserCut(outline, config, CLLaserCut.EType.Island);
            cl.Steps.AddM(cut, new CLLaserCut(common, config, CLLaserCut.EType.CommonLine));
            cl.DoTooling(false);                                                // the holes
            cl.AddWirejoints(cut);
            sPairs.AddOrUpdate(part, cl);
            return cl;
        }
        static readonly ConditionalWeakTable<Part, CLGroup> sPairs = new();
    }
}
