namespace Flux;

/// <summary>A parametric 3D curve (a trimming edge of a surface) over the parameter range <see cref="Domain"/>.</summary>
public abstract class Curve3
{
    /// <summary>A parameter range T0..T1.</summary>
    public readonly record struct Interval(double T0, double T1)
    {
        public double TSpan => T1 - T0;
    }

    public abstract Interval Domain { get; }

    /// <summary>The point at parameter t.</summary>
    public abstract Point3 Eval(double t);

    /// <summary>The unit tangent at parameter t.</summary>
    public virtual Vector3 EvalTangent(double t)
    {
        double h = Domain.TSpan * 1e-5;
        double a = Math.Max(Domain.T0, t - h), b = Math.Min(Domain.T1, t + h);
        return (Eval(b) - Eval(a)).Normalized();
    }

    public Point3 Start => Eval(Domain.T0);
    public Point3 End => Eval(Domain.T1);
    public Point3 Midpoint => Eval(Domain.T0 + Domain.TSpan / 2);

    /// <summary>Points along the curve, the ends included.</summary>
    public Point3[] Discretize(int steps = 16)
        => [.. Enumerable.Range(0, steps + 1).Select(i => Eval(Domain.T0 + Domain.TSpan * i / steps))];

    /// <summary>The edge of the solid this curve lies on, and the id of the same edge on the neighbouring face.</summary>
    public int EdgeId { get; set; }
    public int PairId { get; set; }
}

/// <summary>A closed loop of curves trimming a surface.</summary>
public class Contour3(IEnumerable<Curve3> curves)
{
    public List<Curve3> Curves { get; } = [.. curves];
}
