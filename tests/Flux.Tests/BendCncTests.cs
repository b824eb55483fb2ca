namespace Flux.Tests;

/// <summary>The per-bend CNC values (BSheet): defaults from the brake and the bend, the angle control's usable modes.</summary>
public class BendCncTests
{
    // a 200 x 160 flat with two 90° bends (r 2, t 2) 28 from its long edges, tools P88 / V12 on a 1000 mm brake
    static BendTech Tech(bool acb)
        => Tech(new BendMachine { SHDict = new() { [SH.TableLength] = 1000f }, HasACBLaser = acb,
            Inventory = BToolLibrary.Parse(["punch P88 height=120 angle=88 radius=1 width=26 maxload=1000 pieces=100x2",
                                            "die V12 height=60 angle=88 v=12 radius=1.5 maxload=800 pieces=100x2"]) });
    /// <summary>
    /// Builds the flat, bends it on the given brake and fails the test unless switching to bending
    /// returns OK; the tests read its BendTech.
    /// </summary>
    static BendTech Tech(BendMachine bm)
    {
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
        Assert.Equal(op.Tech.BMachine.OpenHeight - 120 - 60, op.OpenStroke, 6);   // the brake's opening less the tools
        op.OpenStrokeTr = 15;                                                  // Trumpf counts from the mute point
        // OpenStrokeTr and OpenStroke are one value read two ways: setting 15 from the mute point
        // reads back as 15 + MutePosition.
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

    // the per-bend sheet as the table uses it: a typed value comes back as the type of the cell's value, and the sheet
    // takes the ram's and the angle control's values as float (SetData reaches WPF: the test sets what it sets)
    static readonly Type Sheet = typeof(Part).Assembly.GetType("Flux.BSheet", true);
    /// <summary>
    /// BSheet.E is a non-public nested enum; a renamed row makes Enum.Parse throw rather than
    /// return a default.
    /// </summary>
    static object Row(string name) => Enum.Parse(Sheet.GetNestedType("E", System.Reflection.BindingFlags.NonPublic), name);

    [Fact]
    public void Sheet_TypedValuesReachTheBendAndTheSimulation()
    {
        MCIndex.Reload();
        var tech = Tech((BendMachine)Machine.Get("2"));                      // P30R1 (150) in V12 (60)
        var op = tech.Ops[0];
        var sheet = (FXRotTableData)Activator.CreateInstance(Sheet, tech);
        (op.ACB.Mode, op.ACB.System) = (EACBMode.Std, EACBSystem.Low);
        foreach (var row in new[] { "VBend", "ZOpening", "ACBSpringback" })
            Assert.IsType<float>(sheet.GetData(Row(row), 0));
        (op.BendSpeed, op.OpenStroke, op.ACB.SpringbackD) = (5f, 90f, 1.5f);
        // 500 - 150 - 60 = 290: brake 2's opening less the punch and die heights.
        sheet.GetRange(Row("ZOpening"), 0, out _, out double max);
        Assert.Equal(500 - 150 - 60, max, 6);
        // Assert.Equal on objects compares the boxed values, so the float 90f matches and a double
        // 90 would not.
        Assert.Equal(90f, sheet.GetData(Row("ZOpening"), 0));
        Assert.True(tech.SimulateTo(op, EBPhase.BGMotion));
        Assert.Equal(90, tech.PoseAt(tech.Frame).Opening, 6);                  // the ram opens as the sheet says
        var bg = Enum.Parse(Sheet.GetNestedType("EGrp", System.Reflection.BindingFlags.NonPublic), "BG");
        Assert.Contains(Row("RetractDir"), sheet.Rows(bg));                    // a .bnc controller: the fingers' retract direction
    }

    [Fact]
    public void Program_WritesThePerBendValuesTheSheetSets()
    {
        var tech = Tech(false);
        var op = tech.Ops[1];
        (op.Settings.AngleCorrection, op.BendSpeed, op.MutePosition, op.OpenStroke, op.Settings.RamBendDelay) = (0.5f, 4f, 12, 80f, 1.5f);
        (op.Settings.BGXSpeed, op.Settings.BGY1Speed) = (300f, 250f);
        Assert.True(op.SetBGRetractStr(0, 0, "0,5,2"));
        // The file is deleted only at the end, so an assertion that fails first leaves it behind.
        var file = Path.GetTempFileName();
        File.WriteAllText(file, tech.MakeProgram());                        // what GenAllOutputs writes, behind its licence check
        var v = new BNCReader(file).Bends[1].Values;
        Assert.Equal(["0.5", "4", "12", "80", "1.5", "300", "250", "0,5,2"], new[] { "C", "V", "M", "O", "D", "VX", "VY", "P1" }.Select(a => v[a]));
        File.Delete(file);
    }
}
