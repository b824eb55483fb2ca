namespace Flux;

/// <summary>A drawn shape filling the frame, in the item's stroke and fill: a standard one or plines read from a
/// drawing (Custom, fitted into the frame keeping their proportions)</summary>
public class RIShape : RItem
{
    public enum EKind { Rectangle, RoundedRectangle, Ellipse, Triangle, Diamond, Line, Custom }

    public RIShape(Report owner) : base(owner, null)
    {
        if (Settings.StrokeColor.IsNil) Settings.StrokeColor = Color32.Black;
    }

    public EKind Kind { get; set; }
    /// <summary>The plines of a Custom shape, in their own coordinates</summary>
    public Pline[] Plines { get; set; }

    /// <summary>The outlines of the shape over the rectangle</summary>
    public IEnumerable<Pline> GetPlines(Bound2 b)
    {
        double x0 = b.XMin, y0 = b.YMin, x1 = b.XMax, y1 = b.YMax;
        var mid = b.Midpoint;
        switch (Kind)
        {
            case EKind.RoundedRectangle:
                double r = Math.Min(b.Width, b.Height) / 6;
                return [new Pline()
                    .Add(new Point2(x0 + r, y0)).Add(new Point2(x1 - r, y0), new(x1 - r, y0 + r), true)
                    .Add(new Point2(x1, y0 + r)).Add(new Point2(x1, y1 - r), new(x1 - r, y1 - r), true)
                    .Add(new Point2(x1 - r, y1)).Add(new Point2(x0 + r, y1), new(x0 + r, y1 - r), true)
                    .Add(new Point2(x0, y1 - r)).Add(new Point2(x0, y0 + r), new(x0 + r, y0 + r), true).Close()];
            case EKind.Ellipse:
                return [new Pline(Enumerable.Range(0, 72).Select(i => new Point2(
                    mid.X + b.Width / 2 * Math.Cos(i * Math.PI / 36), mid.Y + b.Height / 2 * Math.Sin(i * Math.PI / 36)))).Close()];
            case EKind.Triangle:
                return [new Pline([new(mid.X, y0), new(x1, y1), new(x0, y1)]).Close()];
            case EKind.Diamond:
                return [new Pline([new(mid.X, y0), new(x1, mid.Y), new(mid.X, y1), new(x0, mid.Y)]).Close()];
            case EKind.Line:
                return [Pline.MakeLine(new(x0, mid.Y), new(x1, mid.Y))];
            case EKind.Custom when Plines is { Length: > 0 }:
                var m = Matrix2.Map(new Bound2(Plines), b, true);
                return Plines.Select(p => p.Clone().Xform(m)).ToList();
            default:
                return [Pline.MakeRectangle(b)];
        }
    }

    public override double Render(IPageDevice dev, Report.EView view)
    {
        Settings.SetPen(dev, Settings.FillColor);
        dev.DrawShapes(GetPlines(Bound));
        return Bound.YMax;
    }
}
