using System.Runtime.CompilerServices;

namespace Flux
{
    /// <summary>The outlines a technology is nested by: its outer contours, and those grown by half the part gap
    /// (two placements keep the gap when these do not overlap), by the full gap, and by half the kerf (common-line
    /// cutting, where neighbours share a cut).</summary>
    public class NestOutline
    {
        public NestOutline(IEnumerable<Pline> outer, double partGap, double kerf = 0)
        {
            PartGap = partGap;
            Kerf = kerf;
            OriginalOutline = new Outline(outer.Where(a => a.IsClosed).Select(a => a.Clone()));
        }

        /// <summary>The union of several nest outlines (a selection of placements)</summary>
        public NestOutline(IEnumerable<NestOutline> parts)
        {
            var list = parts.ToList();
            PartGap = list.Count == 0 ? 0 : list.Max(a => a.PartGap);
            Kerf = list.Count == 0 ? 0 : list.Max(a => a.Kerf);
            OriginalOutline = new Outline(list.SelectMany(a => a.OriginalOutline.Plines));
        }

        /// <summary>The outline of a technology: its drawing's outer contours (of every placement for an arranger), the
        /// gap from its cut configuration. Kept until the drawing changes.</summary>
        public static NestOutline Of(IStepCollection tech)
        {
            var gap = tech.Config == null ? 0 : tech.Config.SettingsNest.PartGap;
            if (sCache.TryGetValue(tech, out var no) && no.mVersion == Version(tech) && no.PartGap == gap)
                return no;
            IEnumerable<Pline> outer = tech is FlatArranger fa ? fa.Children.SelectMany(a => a.PartOutlines) : tech.Dwg.OuterPlinesStd;
            no = new NestOutline(outer, gap) { mVersion = Version(tech) };
            sCache.AddOrUpdate(tech, no);
            return no;
        }
        static readonly ConditionalWeakTable<IStepCollection, NestOutline> sCache = new();
        static int Version(IStepCollection tech) => tech is FlatArranger fa ? fa.Children.Count : tech.Dwg?.Entities.Count ?? 0;
        int mVersion;

        public double PartGap { get; }
        public double Kerf { get; }
        public Outline OriginalOutline { get; }
        public Outline HalfBridgeOutline => mHalf ??= OriginalOutline.Inflated(PartGap / 2);
        public Outline FullBridgeOutline => mFull ??= OriginalOutline.Inflated(PartGap);
        public Outline KWOutline => mKW ??= OriginalOutline.Inflated(Kerf / 2);
        /// <summary>The kerf outline keeping its arcs</summary>
        public Outline KWOutlineWithCurves => Kerf <= 0 ? OriginalOutline
            : new(OriginalOutline.Plines.SelectMany(a => (a.Winding == EWinding.CW ? a.Clone().Reverse() : a).Offset(-Kerf / 2)));
        Outline mHalf, mFull, mKW;

        public NestOutline Xformed(Matrix2 m) => new(OriginalOutline.Xform(m).Plines, PartGap, Kerf);
        public NestOutline Rotated(double angle) => Xformed(Matrix2.Rotation(angle));

        /// <summary>The no-fit polygon of a moving nest outline round this one (both grown by half the gap)</summary>
        public List<Pline> ComputeNFP(NestOutline moving) => HalfBridgeOutline.ComputeNFP(moving.HalfBridgeOutline);
    }

    public partial interface IStepCollection
    {
        /// <summary>The outlines the technology is nested by</summary>
        NestOutline NestOutline => NestOutline.Of(this);
    }
}
