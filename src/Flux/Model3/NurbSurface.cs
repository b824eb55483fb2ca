namespace Flux;

/// <summary>A rational B-spline surface: a grid of <see cref="Rows"/> x <see cref="Cols"/> control points with weights,
/// degrees and knot vectors in u (along a row) and v (across rows).</summary>
public class NurbSurface : Surface
{
    public NurbSurface(Point3[,] ctrl, double[,] weights, int degU, int degV, double[] knotsU, double[] knotsV)
    {
        (mCtrl, mW, mDegU, mDegV, mKnotsU, mKnotsV) = (ctrl, weights, degU, degV, knotsU, knotsV);
    }

    public int Rows => mCtrl.GetLength(0);
    public int Cols => mCtrl.GetLength(1);

    public override Point3 Eval(double u, double v)
    {
        // each row evaluated at u gives the control points of a curve in v (as homogeneous points)
        var col = new Point3[Rows];
        var w = new double[Rows];
        for (int r = 0; r < Rows; r++)
        {
            var pts = Enumerable.Range(0, Cols).Select(c => mCtrl[r, c]).ToArray();
            var ws = Enumerable.Range(0, Cols).Select(c => mW?[r, c] ?? 1).ToArray();
            col[r] = NurbCurve3.DeBoor(pts, ws, mDegU, mKnotsU, u);
            w[r] = NurbCurve3.DeBoor(ws.Select(a => new Point3(a, 0, 0)).ToArray(), ws.Select(_ => 1.0).ToArray(), mDegU, mKnotsU, u).X;
        }
        return NurbCurve3.DeBoor(col, w, mDegV, mKnotsV, v);
    }

    public override Vector3 EvalNormal(double u, double v)
    {
        var d = DefaultDomain;
        double hu = d.Width * 1e-5, hv = d.Height * 1e-5;
        double u0 = Math.Max(d.XMin, u - hu), u1 = Math.Min(d.XMax, u + hu), v0 = Math.Max(d.YMin, v - hv), v1 = Math.Min(d.YMax, v + hv);
        return ((Eval(u1, v) - Eval(u0, v)) * (Eval(u, v1) - Eval(u, v0))).Normalized();
    }

    /// <summary>The nearest (u, v) from a grid search, refined by halving steps around the best.</summary>
    public override Point2 GetUV(Point3 pt)
    {
        var d = DefaultDomain;
        const int n = 16;
        Point2 best = d.Midpoint;
        double bd = double.MaxValue;
        for (int i = 0; i <= n; i++)
            for (int j = 0; j <= n; j++)
            {
                var uv = new Point2(d.XMin + d.Width * i / n, d.YMin + d.Height * j / n);
                double dist = Eval(uv.X, uv.Y).DistTo(pt);
                if (dist < bd) { bd = dist; best = uv; }
            }
        double su = d.Width / n, sv = d.Height / n;
        for (int k = 0; k < 30; k++, su /= 2, sv /= 2)
            foreach (var (du, dv) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
            {
                var uv = new Point2(Math.Clamp(best.X + du * su, d.XMin, d.XMax), Math.Clamp(best.Y + dv * sv, d.YMin, d.YMax));
                double dist = Eval(uv.X, uv.Y).DistTo(pt);
                if (dist < bd) { bd = dist; best = uv; }
            }
        return best;
    }

    protected override Bound2 DefaultDomain => new(mKnotsU[mDegU], mKnotsV[mDegV], mKnotsU[^(mDegU + 1)], mKnotsV[^(mDegV + 1)]);

    readonly Point3[,] mCtrl;
    readonly double[,] mW;
    readonly int mDegU, mDegV;
    readonly double[] mKnotsU, mKnotsV;
}
