namespace Flux
{
    public partial class Layout
    {
        /// <summary>Adds a slice cut along the line through pt at angle (radians), across the whole sheet: from the
        /// first to the last crossing of the sheet outline. It goes at index in the steps (-1: at the end); a line
        /// missing the sheet adds nothing.</summary>
        public SliceCut AddSliceLine(Point2 pt, double angle, int index)
        {
            var dir = new Vector2(Math.Cos(angle), Math.Sin(angle));
            var hits = SheetOutline.GetIntersections(pt, pt + dir, true).Select(a => a.Item1)
                                   .OrderBy(a => (a - pt).Dot(dir)).ToList();
            if (hits.Count < 2 || hits[0].EQ(hits[^1], GeoTol.Eps))
                return null;
            var cut = new SliceCut(hits[0], hits[^1], Config);
            if (index < 0 || index >= Steps.Count)
                Steps.Add(cut);
            else
                Steps.Insert(index, cut);
            SequenceDirty();
            return cut;
        }
    }
}
