/*
 * Tests how a part's bending is set up from a press brake. Settings come from the brake, are
 * normalised and stored at the part, and the part hides the angle-control rows while the brake has
 * no laser. The simulation steps of a bend turn the sheet, and the folded model is posed on the
 * die. One helper builds a brake with a one-punch, one-die tool library. Another builds a
 * U-channel flat, folds it and switches it to bending.
 */
namespace Flux.Tests;

public class FrameTests
{
    /// <summary>
    /// ToDictionary throws if a key is passed twice, so each setting may be given only once.
    /// </summary>
    static BendMachine Brake(params (SH Key, object Value)[] values)
        => new() { SHDict = values.ToDictionary(a => a.Key, a => a.Value), Inventory = BToolLibrary.Parse(
               ["punch P88 height=120 angle=88 radius=1 width=26 maxload=1000 pieces=100x2,50x1,20x2,10x1",
                "die V12 height=60 angle=88 v=12 radius=1.5 maxload=800 pieces=100x2,50x1,20x2,10x1"]) };

    // U-channel of 200 along the bends: flanges of 30 on a web of 100 (t 2, r 2, 90°), its model folded from the flat
    static BendTech UChannel()
    {
        // The two bend lines sit 28.2 from each long edge (152.8 - 124.6 = 28.2) and 96.4 apart.
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 152.8));
        foreach (var y in new[] { 28.2, 124.6 })
            dwg.Entities.Add(new E2Bendline([new Point2(0, y), new Point2(200, y)], Math.PI / 2, 2, 2) { KFactor = 0.4 });
        var part = new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
        part.Model = SheetFolder.Fold(dwg, 2);
        // The assertion throws unless the switch returns OK, so callers get a BendTech only from a
        // successful switch.
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, Brake((SH.TableLength, 1000f))));
        return part.BendTech;
    }

    [Fact]
    public void BendSettings_InheritTheBrakesNormalizeAndHideAngleControlWithoutLasers()
    {
        var brake = Brake((SH.BendCalc, Sheaf.EBendCalc.TechBilibin), (SH.ACBWarnTolerance, 2f), (SH.ACBErrorTolerance, 1f));
        // An empty part is enough here because only the settings taken from the brake are checked.
        var tech = new BendTech(new Part(), brake);
        Assert.IsType<TBSBendCalc>(brake.BendCalc);
        Assert.Equal(Sheaf.EBendCalc.TechBilibin, tech.Settings.BendCalc);
        Assert.Equal(EShading.Realistic, tech.Settings.View.ShowBRobot);              // unset: its default

        tech.Settings.Normalize();                                                      // warning above error: swapped
        Assert.Equal((1f, 2f), (tech.Settings.Brake.ACBWarnTolerance, tech.Settings.Brake.ACBErrorTolerance));
        Assert.Equal(2f, brake.Settings.ACBWarnTolerance);                              // written at the part, not the brake

        // The part's BendTech is itself the filter that decides which settings rows the editor
        // shows.
        ISheafEditFilter filter = tech;
        Assert.Equal(Sheaf.EState.Hidden, filter.GetState(SH.ACBWarnTolerance, ".Brake"));
        brake.HasACBLaser = true;
        Assert.Equal(Sheaf.EState.Normal, filter.GetState(SH.ACBWarnTolerance, ".Brake"));
    }

    [Fact]
    public void BendPose_StepsTurnTheBendAndTheModelIsPosedOnTheDie()
    {
        var tech = UChannel();
        var op = tech.Ops[0];
        // ToDictionary also fails if two steps share a phase, so each phase must occur only once.
        var steps = op.ISteps.Cast<IBSimStep>().ToDictionary(a => a.Phase);
        Assert.Equal(0, steps[EBPhase.ThickSideIn].TurnAngle(1));
        Assert.Equal(op.Angle + op.Springback, steps[EBPhase.Bend].TurnAngle(1), 9);
        // A LieOn of 1 puts the released angle at the end of the op's turn range.
        Assert.Equal(1, steps[EBPhase.Release].TurnAngle(1).LieOn(op.StartTurnAngle, op.EndTurnAngle), 9);

        // Each plane's mesh points are moved by that entity's transform in the pose, then boxed,
        // so Size.Z is the posed height of the sheet.
        Bound3 Planes(FPoseSheet pose) => new(pose.Entities.OfType<E3Plane>().SelectMany(e => e.EnumMeshes().SelectMany(m => m.Pts).Select(p => p * pose[e].Xfm)));
        Assert.Equal(2, Planes(op.GetPoseSheet(0)).Size.Z, 6);                          // nothing bent yet: flat
        var model = new Bound3(tech.Model.Planes.SelectMany(e => e.EnumMeshes().SelectMany(m => m.Pts)));
        Assert.Equal(model.Size.Z, Planes(tech.Ops[1].GetPoseSheet(1)).Size.Z, 6);      // all made: as modelled

        tech.Frame = new SFrame(0, 3, 1);                                                // the first bend released
        var flex = tech.Model.Flexes.First(a => a.BendlineUID == op.Lines[0].UID);
        var pose = op.GetPoseSheet(1);                                                  // the middle of its zone on the die's centre
        // The zone's middle is the midpoint of the flex's socket origin and its tail origin, each
        // posed with its own entity, then taken into simulation coordinates.
        var onDie = (flex.Socket.Org * pose[flex].Xfm).Midpoint(flex.GetTailCS().Org * pose[flex.Windward.First()].Xfm) * tech.PartSimXfm;
        Assert.True(onDie.DistTo(new Point3(op.XFullSpan.Min, 0, 0)) < 1e-6, onDie.ToString());
    }
}
