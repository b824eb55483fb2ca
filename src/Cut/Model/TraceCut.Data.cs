namespace Flux
{
    /// <summary>The path of a contour cut as the panels draw it: the lead-in alone and the whole profile (the lead-in
    /// followed by the contour)</summary>
    public record TraceData(Pline AppProfile, Pline Profile);

    public abstract partial class TraceCut
    {
        /// <summary>Is the contour a standard shape (a circle...) that the machine cuts with its own macro?</summary>
        public bool IsMacroShape => Contour.IsClosed && Contour.ShapeDesc.Id != ShapeId.None;

        /// <summary>The cut as made: the lead-in to ApproachBase and the contour in cutting direction from there</summary>
        public TraceData TD0 => new(LeadIn, Join(LeadIn, Trace));

        /// <summary>The cut laid on the contour as drawn: the lead-in (from the scrap side, halving the angle of the
        /// node) ends at the contour's first node and the contour follows in its own direction, so lie l of the
        /// contour is lie l + AppProfile.Count of the profile</summary>
        public TraceData TDNeutral
        {
            get
            {   var c = Contour;
                Pline lead = null;
                var len = LeadIn?.Perimeter ?? 0;
                if (c.IsClosed && len > GeoTol.Eps)
                {   var dir = ScrapSide(c, 0) + ScrapSide(c, c.Count - 1e-6);          // between the sides at the node
                    dir = dir.Length > 1e-6 ? dir.Normalized() : ScrapSide(c, 0);
                    lead = Pline.MakeLine(c.P1 + dir * len, c.P1);
                }
                return new(lead, Join(lead, c));
            }
        }

        static Pline Join(Pline lead, Pline contour)
        {
            var p = new Pline();
            if (lead != null)
                foreach (var s in lead.Segs)
                    p.AddSeg(s);
            foreach (var s in contour.Segs)
                p.AddSeg(s);
            return p;
        }
    }
}
