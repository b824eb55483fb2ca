namespace Flux;

/// <summary>Shows the fixture under the mounted part: each rib plate's outline stood in its plane, and the base plate.</summary>
public class TrimFixtureVM(TrimTech tech) : VModel(tech.Fixture)
{
    public TrimTech Tech { get; } = tech;

    public override void Draw()
    {
        var f = Tech.Fixture;
        if (f == null) return;
        Lux.Color = Color32.DarkGreen;
        foreach (var plate in f.Plates)
            foreach (var pl in plate.Contours)
                Lux.Draw(EDraw.Line, pl.Discretize(0.1).Append(pl.P1).Select(p => plate.AlongX ? new Point3(p.X, plate.At, p.Y) : new Point3(plate.At, p.X, p.Y)));
        double z = f.MountBound.ZMin - f.MountOffset;
        foreach (var pl in f.EmitBasePlateDwg().E2Plines.Select(a => a.Pline))
            Lux.Draw(EDraw.Line, pl.Discretize(0.1).Append(pl.P1).Select(p => new Point3(p.X, p.Y, z)));
    }
}
