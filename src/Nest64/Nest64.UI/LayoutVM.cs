namespace Flux
{
    /// <summary>Shows a layout being edited: its placements (see FlatArrangerVM); the sheet is drawn by
    /// DrawTheSheet, its corners picked as measure points</summary>
    public class LayoutVM : FlatArrangerVM
    {
        public LayoutVM(Layout lay, bool drawTooling, bool drawIDs) : base(lay)
        {
            Lay = lay;
            DrawTooling = drawTooling;
            DrawIDs = drawIDs;
        }

        public Layout Lay { get; }
        /// <summary>Leaves out the marks of the clamps (slat pins) holding the sheet</summary>
        public bool SuppressSlatPinsView { get; set; } = true;

        public override void Draw()
        {
            CutSeqVM.DrawSequenceLines(Lay);
            if (SuppressSlatPinsView)
                return;
            Lux.Layer = ELayer.Model;
            Lux.Color = Color32.Gray(90);
            foreach (var x in Lay.Clamps)
                Lux.DrawRectangle(new Bound2(x - 20, -30, x + 20, 0));
        }

        /// <summary>Draws the sheet's outline, and its margin dashed</summary>
        public static void DrawTheSheet(Layout lay)
        {
            Lux.Layer = ELayer.Model;
            Lux.Color = Color32.Gray(160);
            Lux.Linetype = ELType.Solid;
            Lux.DrawPline(lay.SheetOutline);
            Lux.Linetype = ELType.Dashed;
            foreach (var pl in lay.SheetNestRegion)
                Lux.DrawPline(pl);
            Lux.Linetype = ELType.Solid;
        }

        /// <summary>The sheet corner within 10 pixels of the point, as a measure point; null if none</summary>
        public SheetMeasurePt PickCorner(Point2 pt)
        {
            var pix = Lux.WorldToPixel(pt);
            return Lay.PossibleMeasurePts.FirstOrDefault(a => Lux.WorldToPixel(a.Pt).DistTo(pix) < 10);
        }
    }
}
