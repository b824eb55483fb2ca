namespace Flux.Tests;

/// <summary>The per-bend CNC values (BSheet): defaults from the brake and the bend, the angle control's usable modes.</summary>
public class BendCncTests
{
    // a 200 x 160 flat with two 90° bends (r 2, t 2) 28 from its long edges, tools P88 / V12 on a 1000 mm brake
    static BendTech Tech(bool acb)
    {
        var bm = new BendMachine { SHDict = new() { [SH.TableLength] = 1000f }, HasACBLaser = acb,
            Inventory = BToolLibrary.Parse(["punch P88 height=120 angle=88 radius=1 width=26 maxload=1000 pieces=100x2",
                                            "die V12 height=60 angle=88 v=12 radius=1.5 maxload=800 pieces=100x2"]) };
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 160));
        foreach (var y in new[] { 28.0, 132.0 })
            dwg.Entities.Add(new E2Bendline([new Point2(0, y), new Point2(200, y)], Math.PI / 2, 2, 2) { KFactor = 0.4 });
        var part = new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, bm));
        return part.BendTech;
    }

    [Fact]
    public void Defaults_SpeedOpeningAndDeformedLength()
    {
        var op = Tech(false).Ops[0];
        Assert.Equal(2 * 12 / 4.0, op.BendSpeed, 6);                         // the sheet turns at most 2 rad/s in the V12
        Assert.Equal(200 - 120 - 60, op.OpenStroke, 6);                       // the brake's opening less the tools
        op.OpenStrokeTr = 15;                                                  // Trumpf counts from the mute point
        Assert.Equal(15 + op.MutePosition, op.OpenStroke, 6);
        Assert.Equal(200, op.DeformingLength, 6);                             // 200 of tools under the whole bend
    }

    [Fact]
    public void BadACModes_NoAngleControlOrNoReference()
    {
        var off = Tech(false).Ops[0].BadACModes;
        Assert.Equal(ACBSettings.ReasonNoACB, off[EACBMode.Laser]);
        var ops = Tech(true).Ops;
        Assert.False(ops[0].BadACModes.ContainsKey(EACBMode.Laser));
        Assert.Equal(ACBSettings.ReasonNoReference, ops[0].BadACModes[EACBMode.Reference]);   // no bend before it
        Assert.False(ops[1].BadACModes.ContainsKey(EACBMode.Reference));                      // the first, same angle
    }
}
