/*
 * Draws the transfer view and builds its child models. Draw puts the track, the part's path and
 * each robot straight into the scene; the floor, component and gripper boxes are child models,
 * built on first request. While shown, the model watches both the technology and its cell, and
 * some changes drop the children so they are built again. Gripper boxes sit at the robot tips of
 * the current frame, so frame changes rebuild them too.
 */
namespace Flux;

/// <summary>The transfer view: the cell's floor (picked: the cell's setup), its components (picked: added to the
/// sequence, or edited while setting up), the track with the robots at the simulation's frame and their grippers, and
/// the path of the part through the positions.</summary>
public class TransferTechVM(TransferTech tech) : VModel(tech)
{
    public TransferTech Tech { get; } = tech;

    public override void Draw()
    {
        var cell = Tech.Cell;
        Lux.Layer = ELayer.Model;
        Lux.Color = Color32.Gray(90);
        Lux.Draw(EDraw.Line, new Point3(cell.TrackSpan.Min, 0, 0), new Point3(cell.TrackSpan.Max, 0, 0));
        Lux.Color = Color32.Green;
        // Each position's placement origin, moved from its component's coordinates to the floor's,
        // so the green line follows the part's path.
        Lux.Draw(EDraw.Line, Tech.Positions.Select(a => a.Local.Org * a.Shelf.Xfm));
        for (int r = 0; r < (cell.TwoRobots ? 2 : 1); r++)
        {
            var pose = Tech.GetRobotPose(r);
            Lux.Color = pose.InReach ? Color32.Yellow : Color32.Red;
            // Each robot is a line from its carriage up to home height, then to its tip; it is red
            // when the tip is out of reach.
            Lux.Draw(EDraw.Line, new Point3(pose.TrackX, 0, 0), new Point3(pose.TrackX, 0, TransferTech.HomeHeight), pose.Tip);
        }
    }

    public override VModel GetChildVM(int n)
    {
        mKids ??= MakeKids();
        return n < mKids.Count ? mKids[n] : null;
    }

    protected override void OnShow()
    {
        Tech.PWatch(OnPropChanged);
        Tech.Cell.PWatch(OnPropChanged);
    }

    protected override void OnHide()
    {
        Tech.PUnwatch(OnPropChanged);
        Tech.Cell.PUnwatch(OnPropChanged);
    }

    void OnPropChanged(object sender, EProp prop)
    {
        // SimFrame is in this list because gripper boxes take their place from the robot pose at
        // build time.
        if (prop is EProp.Cell or EProp.Components or EProp.Positions or EProp.SimFrame)
        {
            // Old children are told they are removed before the list is dropped and ChildAdded
            // announces a fresh set.
            mKids?.ForEach(a => a.Removed(this));
            mKids = null;
            ChildAdded();
        }
        Redraw();
    }

    List<VModel> MakeKids()
    {
        var cell = Tech.Cell;
        var kids = new List<VModel>();
        // The floor is a 10 mm slab just below z = 0.
        var floor = new Mechanism("Floor", Box(cell.Floor, -10, 0)) { SelectionProxy = new TransferFloorProxy(Tech) };
        kids.Add(MechanismVM.Make(floor));
        foreach (var c in cell.Components)
        {
            var t = c.TableBound;
            var m = new Mechanism(c.Name, Box(new Bound2(t.XMin, t.YMin, t.XMax, t.YMax), 0, t.ZMax)) { Xfm = c.Xfm, SelectionProxy = c };
            kids.Add(MechanismVM.Make(m));
        }
        for (int r = 0; r < Tech.Grippers.Length; r++)
        {
            var pose = Tech.GetRobotPose(r);
            var g = Tech.Grippers[r];
            // A gripper whose item is not a BGripper gets a 100 mm square footprint.
            var fp = (g.Item as BGripper)?.FPBound ?? new Bound2(-50, -50, 50, 50);
            // Only translated to the tip, never turned.
            var m = new Mechanism(g.Name, Box(fp, 0, 50)) { Xfm = Matrix3.Translation(pose.Tip - Point3.Zero), SelectionProxy = g };
            kids.Add(MechanismVM.Make(m));
        }
        return kids;
    }

    /// <summary>A box over the rectangle from z0 to z1</summary>
    static Model3 Box(Bound2 b, double z0, double z1)
        => MeshMaker.MakeSlab([Pline.MakeRectangle(b)], Math.Max(1, z1 - z0), Matrix3.Translation(new Vector3(0, 0, z0))).ToModel();

    List<VModel> mKids;
}
