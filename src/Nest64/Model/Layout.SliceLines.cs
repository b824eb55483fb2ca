namespace Flux
{
    public partial class Layout
    {
        /// <summary>Adds the slice line through pt at angle (radians) across the sheet: its segment cuts, which run
        /// between the parts and stop short of them (SheetSliceAdapter.SliceLine). They go at index in the steps (-1: at
        /// the end); returns the first, or null when the line misses the sheet or runs only through parts.</summary>
        public SliceCut AddSliceLine(Point2 pt, double angle, int index)
        {
            var cuts = new SheetSliceAdapter.SliceLine(this, pt, angle).SegmentTooling;
            if (cuts.Count == 0)
                return null;
            Steps.InsertRange(index < 0 || index >= Steps.Count ? Steps.Count : index, cuts);
            SequenceDirty();
            CodeDirty = true;
            return cuts[0];
        }
    }
}
