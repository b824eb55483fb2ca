/*
 * Draws a developer reference sphere that shows a set of attitude directions. Create places it
 * above the posture pegs of a command sequence and gives it a radius of 100. DrawSphercalPlot
 * draws, unless DisablePlot is set, a white unshaded sphere, meridians every 10 degrees, latitude
 * circles, a blue equator and Z-axis ticks. It then draws each attitude as a magenta spike. The
 * sphere mesh and the great-circle points are built on first use and reused afterwards.
 */
namespace Flux;

class AttitudeVectorPlot
{
    readonly int mcSphereDiv = 32;
    Point3[] ptsCircle;
    Mesh3 _sphereMesh;
    Mesh3 _annulusDisk;

    readonly Point3 mCenter;
    readonly double mRadius;
    readonly List<Vector3> mAttitudes;

    AttitudeVectorPlot(Point3 center, double radius, IEnumerable<Vector3> attitudes)
    {
        mCenter = center;
        mRadius = radius;
        mAttitudes = attitudes.ToList();
    }

    public static AttitudeVectorPlot Create(FanCmdSeqPostureIntr postureIntr)
    {
        var stances = postureIntr.CoreCmds.SelectMany(a => a.GetFencePegs()).ToList();
        var bound = new Bound3(stances.Select(a => a.Position));
        var incZ = 100;
        // Center is the midpoint of the peg bound, raised by half its ZMax plus 100, and the
        // radius is 100. For example, ZMax 40 lifts the center 120 above the bound midpoint.
        return new AttitudeVectorPlot((Point3)bound.Midpoint + Geo.V3(0, 0, bound.ZMax/2 + incZ),
            incZ, stances.Select(a => a.Attitude));
    }

    public bool DisablePlot { set; get; }

    public void DrawSphercalPlot()
    {
        if (DisablePlot)
            return;
            
        Lux.Color = Color32.White;
        using (new LuxShading(EShading.Unshaded))
            Lux.DrawMesh(SphereMesh);
            
        // Draw equatorial axis
        Lux.Color = Color32.Blue;
        // For a radius of 100, AttitudeHeight is 20, so the polar ticks run about 6.67 beyond the
        // sphere at both poles.
        var halfHt = AttitudeHeight / 3;
        Lux.Draw(EDraw.Segment, mCenter + Vector3.ZAxis * mRadius, mCenter + Vector3.ZAxis * (mRadius + halfHt), 
            mCenter - Vector3.ZAxis * mRadius, mCenter - Vector3.ZAxis * (mRadius + halfHt));

        // Create great circles in 10 degrees
        var clrLatitude = Color32.Gray(128);
        // Each pass stands the base XY circle upright with rotX, then turns it about Z by degs.
        // This draws 18 meridians from 0 to 170 degrees, with 0 in green and 90 in red.
        var rotX = Matrix3.Rotation(EAxis.X, 90.D2R());
        for (int degs = 0; degs < 180; degs += 10)
        {
            if (degs == 0)
                Lux.Color = Color32.Green;
            else if (degs == 90)
                Lux.Color = Color32.Red;
            else
                Lux.Color = clrLatitude;
                
            var rotZ = Matrix3.Rotation(EAxis.Z, degs.D2R());
            DrawGreatCircle(rotX * rotZ);
        }

        // Draw inner circles
        // and circles at latitude 10 - 80 degs
        const int cSteps = 48;
        var rotInZ = Matrix3.Rotation(EAxis.Z, 2 * Math.PI / cSteps);
        var vecs = new Vector3[cSteps];
        vecs[0] = Geo.V3(1, 0, 0);
        // Fills 48 unit vectors around Z, 7.5 degrees apart, starting from +X.
        Enumerable.Range(1, cSteps-1).ForEach(a => vecs[a] = vecs[a-1] * rotInZ);
        var trans = Matrix3.Translation((Vector3)mCenter);
        for (double latX = 10; latX < 90; latX += 10)
        {
            // At latitude 30 with radius 100, r is about 87.0 and the shift is 50, mirrored below
            // the equator. The 1.005 factor keeps the lines just outside the mesh.
            var r = mRadius * Math.Cos(latX.D2R()) * 1.005; // Plot in slightly larger sphere
            var zShift = mRadius * Math.Sin(latX.D2R());
            
            Lux.Color = clrLatitude;
            Lux.Draw(EDraw.Line, vecs.Select(a => (Geo.P3(0, 0, zShift) + a * r) * trans));
            Lux.Draw(EDraw.Line, vecs.Select(a => (Geo.P3(0, 0, -zShift) + a * r) * trans));
        }

        // Draw equator circle
        var radius = mRadius * 1.005;
        Lux.Color = Color32.Blue;
        Lux.Draw(EDraw.Line, vecs.Select(a => (Geo.P3(0, 0, 0) + a * radius) * trans));

        Lux.Color = Color32.Magenta;
        PlotStances(mAttitudes);
    }

    void PlotStances(List<Vector3> attitudes)
    {
        // With radius 100, spikes start at 110 and end below 120. With four attitudes, radInc is
        // 2.5, so the outer ends sit at 110, 112.5, 115 and 117.5, which keeps overlapping
        // directions apart. An empty list draws nothing.
        var thickness = AttitudeHeight / 2; // Not sized proportionally
        var radius0 = mRadius + AttitudeHeight / 2;
        var radiusEnd = radius0 + thickness;
        var radInc = (radiusEnd - radius0) / attitudes.Count;
        var pts = new List<Point3>();
        for (int idx = 0; idx < attitudes.Count; ++idx)
        {
            pts.Add(mCenter + attitudes[idx] * mRadius);
            pts.Add(mCenter + attitudes[idx] * radius0);
            radius0 += radInc;
        }
        Lux.Draw(EDraw.Segment, pts);
        // Even indices are the points on the sphere and odd indices are the outer spike tips.
        Lux.Draw(EDraw.Point, pts.Where((a, idx) => idx % 2 == 0));
        Lux.Draw(EDraw.Point, pts.Where((a, idx) => idx % 2 == 1));
    }

    void DrawGreatCircle(Matrix3 xfm)
    {
        const int cSteps = 48;
        // Built once with 49 points; the last point repeats the first after a full turn, which
        // closes the circle.
        if (ptsCircle == null)
        {
            ptsCircle = new Point3[cSteps + 1];
            ptsCircle[0] = Geo.P3(mRadius * 1.005, 0 , 0);
            var rotZ = Matrix3.Rotation(EAxis.Z, 2 * Math.PI / cSteps);
            Enumerable.Range(1, cSteps).ForEach(a => ptsCircle[a] = ptsCircle[a-1] * rotZ);
        }
        var trans = (Vector3)mCenter;
        Lux.Draw(EDraw.Point, ptsCircle.Select(a => a * xfm + trans));
    }
    
    /// <summary>
    /// Both meshes are created lazily with 32 divisions and depend only on the fixed center and
    /// radius.
    /// </summary>
    Mesh3 SphereMesh => _sphereMesh ?? (_sphereMesh = Mesh3.MakeSphere(mCenter, mRadius, mcSphereDiv));
    Mesh3 AnnulusDisk => _annulusDisk ?? (_annulusDisk = Mesh3.MakeEquatorialAnnulusDisk(mCenter, mRadius, AttitudeHeight / 5, mcSphereDiv));
    double AttitudeHeight => mRadius * 0.2;
}
