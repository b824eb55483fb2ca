namespace Flux
{
    /// <summary>A point where the machine measures the position of the sheet</summary>
    public record SheetMeasurePt(Point2 Pt)
    {
        public string ToString(double scale) => $"{(Pt.X * scale).ToS(2)}, {(Pt.Y * scale).ToS(2)}";
    }
}
