/*
 * Evaluates a rational B-spline curve with de Boor's algorithm on weight-multiplied control
 * points, then divides by the blended weight; NurbSurface reuses the static DeBoor to evaluate its
 * surface row by row.
 */
namespace Flux;

/// <summary>A rational B-spline curve: control points, weights, degree and knot vector.</summary>
public class NurbCurve3 : Curve3
{
    public NurbCurve3(IEnumerable<Point3> ctrl, IEnumerable<double> weights, int degree, IEnumerable<double> knots)
    {
        Ctrl = [.. ctrl];
        // Null weights become all ones, which gives a plain non-rational B-spline.
        Weights = weights?.ToArray() ?? [.. Ctrl.Select(_ => 1.0)];
        Degree = degree;
        Knots = [.. knots];
    }

    public Point3[] Ctrl { get; }
    public double[] Weights { get; }
    public int Degree { get; }
    public double[] Knots { get; }

    /// <summary>
    /// For example, degree 2 with knots {0,0,0,1,2,2,2} gives the domain 0 to 2.
    /// </summary>
    public override Interval Domain => new(Knots[Degree], Knots[^(Degree + 1)]);

    public override Point3 Eval(double t) => DeBoor(Ctrl, Weights, Degree, Knots, t);

    /// <summary>De Boor's algorithm on the weighted (homogeneous) control points.</summary>
    internal static Point3 DeBoor(IReadOnlyList<Point3> ctrl, IReadOnlyList<double> w, int p, double[] knots, double t)
    {
        int n = ctrl.Count - 1;
        t = Math.Clamp(t, knots[p], knots[n + 1]);
        int k = p;
        while (k < n && t >= knots[k + 1]) k++;
        var d = new double[p + 1, 4];
        for (int j = 0; j <= p; j++)
        {
            var c = ctrl[j + k - p];
            double wj = w[j + k - p];
            d[j, 0] = c.X * wj; d[j, 1] = c.Y * wj; d[j, 2] = c.Z * wj; d[j, 3] = wj;
        }
        for (int r = 1; r <= p; r++)
            for (int j = p; j >= r; j--)
            {
                double den = knots[j + 1 + k - r] - knots[j + k - p];
                // Repeated knots make den zero, and a = 0 then keeps the lower point.
                double a = den == 0 ? 0 : (t - knots[j + k - p]) / den;
                for (int i = 0; i < 4; i++) d[j, i] = (1 - a) * d[j - 1, i] + a * d[j, i];
            }
        return new Point3(d[p, 0] / d[p, 3], d[p, 1] / d[p, 3], d[p, 2] / d[p, 3]);
    }
}
