/*
 * Draws the mounted part, the blank's box and the simulated wrist itself, and gives as children a
 * selectable object for each contour, stance peg, cut path with its commands and pose pegs, entry,
 * issue, coplanar run and shown traversal, plus the NC origin, the fixture and the reorient box.
 * Children are made lazily and thrown away on every Tech.Changed, so a toolpath, mount or fixture
 * change rebuilds them all. TrimSim.Changed only redraws, since a new posture leaves the children
 * as they are.
 */
namespace Flux;

/// <summary>The trim view: the mounted part, the cut paths (with their commands and poses), traversals, contours,
/// contour entries, issues, the NC origin, the fixture and the simulated wrist.</summary>
public class TrimTechVM(TrimTech tech) : VModel(tech)
{
    public TrimTech Tech { get; } = tech;

    public override void Draw()
    {
        Lux.Layer = ELayer.Model;
        Lux.Color = Color32.Gray(170);
        foreach (var m in Tech.Owner.SurfaceModel?.EnumMeshes() ?? [])
        {   var mm = new Mesh3();
            // The part's points are moved into machine coordinates on every draw; the triangle
            // indices carry over unchanged because the point order is kept.
            mm.Pts.AddRange(m.Pts.Select(p => p * Tech.PartMountXfm));
            mm.Tris.AddRange(m.Tris);
            Lux.DrawMesh(mm);
        }
        if (Tech.Blank != null)
        {   Lux.Color = Color32.Cyan;
            TrimUtil.DrawBoundBox(Tech.Blank.Bound, Tech.PartMountXfm);
        }
        if (Tech.TrimSim.CurrentPosture is { } p)
        {
            var w = Tech.TrimMachine.OffsetWristXform;
            var m = w.MachinePoint(p.Point, p.Pose);
            Lux.Color = Tech.TrimSim.Colliding ? Color32.Red : Color32.Yellow;
            // The wrist is one polyline: a 300 stub straight above the machine point, then the
            // machine point, the swing pivot and the nozzle tip, red while colliding.
            Lux.Draw(EDraw.Line, m + new Vector3(0, 0, 300), m, w.SwingPivot(m, p.Pose), p.Point);
        }
    }

    public override VModel GetChildVM(int n)
    {
        mKids ??= MakeKids();
        return n < mKids.Count ? mKids[n] : null;
    }

    protected override void OnShow()
    {
        Tech.Changed += OnChanged;
        Tech.TrimSim.Changed += Redraw;
    }

    protected override void OnHide()
    {
        Tech.Changed -= OnChanged;
        Tech.TrimSim.Changed -= Redraw;
    }

    void OnChanged()
    {
        // The old children are told they are gone before the list is dropped; ChildAdded and
        // Redraw make the view ask for the new ones.
        mKids?.ForEach(a => a.Removed(this));
        mKids = null;
        ChildAdded();
        Redraw();
    }

    List<VModel> MakeKids()
    {
        var kids = new List<VModel>();
        var path = Tech.OffsetWristToolpath;
        foreach (var contour in Tech.TrimJobTech.Subparts.SelectMany(a => a.Contours))
        {
            // The contour's points are worked out once, here, and the draw callback only reuses
            // them.
            var pts = contour.CreateBasePath().Stances.Select(a => a.Point).ToList();
            // a contour cut is picked as its cut (a skipped one as the contour, to take it back)
            kids.Add(new TrimObjVM(contour.IsSkipped ? contour : contour.Cut, () => { Lux.Color = contour.IsSkipped ? Color32.Gray(110) : Color32.Green; Lux.Draw(EDraw.Line, pts); }));
            if (!contour.IsSkipped)
                kids.AddRange(contour.Pegs.Select(peg => new TrimObjVM(peg, () => { Lux.Color = peg.Tilt != 0 ? Color32.Magenta : Color32.Green; Lux.DrawPointMarker(peg.CS.Org, 8); })));
        }
        foreach (var cut in Tech.Cuts)
        {
            var blk = path.GetBlock(cut);
            var cmdKids = blk.FanCmds.Select(c => (VModel)new TrimObjVM(new TrimCmdInspection(Tech, c), () => { })).ToList();
            // The closing stance repeats the first, so 5 stances give 4 pose presenters, indices 0
            // to 3, matching the wrap-around in TrimPosePresenter.
            int pegs = cut.GetCutStances().Count - 1;
            cmdKids.AddRange(Enumerable.Range(0, pegs).Select(i => {
                var pp = new TrimPosePresenter(cut, i);
                var at = pp.GetPosePegStance();
                return new TrimObjVM(pp, () => { Lux.Color = pp.IsOverridden ? Color32.Magenta : Color32.Blue; Lux.Draw(EDraw.Point, at.Position); });
            }));
            // The cut's line runs through each command's start and then the last command's end.
            var line = blk.FanCmds.Select(a => a.A.Position).Append(blk.FanCmds[^1].B.Position).ToList();
            kids.Add(new TrimObjVM(new TrimCmdSeqPresenter(blk), () => { Lux.Color = Color32.Orange; Lux.Draw(EDraw.Line, line); }, cmdKids));
            var entry = new ContourEntryPresenter(cut);
            kids.Add(new TrimObjVM(entry, () => { Lux.Color = Color32.White; Lux.Draw(EDraw.Point, entry.MarkerPosition); }));
            foreach (var issue in cut.Issues)
            {
                // Nine points with i from 0 to 8 cover the issue end to end; an offset range of
                // 100 to 140 gives a point every 5.
                var ipts = Enumerable.Range(0, 9).Select(i => blk.GetSimPostureIntr().GetOffsetPosture(issue.OffsetRange.Min + issue.Length * i / 8).Point).ToList();
                kids.Add(new TrimObjVM(issue, () => { Lux.Color = Color32.Red; Lux.Draw(EDraw.Line, ipts); }));
            }
            foreach (var cp in cut.Contour.CoplanarityInfoPresenters)
            {
                var cpts = cp.CoplanarityInfo.Cmds.Select(a => a.A.Position).ToList();
                kids.Add(new TrimObjVM(cp, () => { }));
            }
        }
        if (Tech.ShowTraversals)
            foreach (var trav in path.Blocks.OfType<TraversalCmdSeqBlock>())
            {
                var line = trav.FanCmds.Select(a => a.A.Position).Append(trav.FanCmds[^1].B.Position).ToList();
                // The linetype goes back to normal after the dashed line so that later drawing is
                // not dashed.
                kids.Add(new TrimObjVM(new TraversalCmdSeqPresenter(trav), () => { Lux.Color = Color32.Gray(200); Lux.Linetype = ELType.Dashed; Lux.Draw(EDraw.Line, line); Lux.Linetype = ELType.Normal; }));
            }
        var nc = new NcOriginPresenter(Tech);
        kids.Add(new TrimObjVM(nc, () => { Lux.Color = Color32.Red; Lux.DrawPointMarker(nc.NcOriginPt, 12); }));
        // The fixture is shown only when the tech has one and ShowFixture is on; toggling either
        // raises Changed, which rebuilds this list.
        if (Tech.HasFixture && Tech.ShowFixture) kids.Add(new TrimFixtureVM(Tech));
        kids.Add(new TrimObjVM(new ReorientTech(Tech), () => { Lux.Color = Color32.Yellow; TrimUtil.DrawBoundBox(Tech.Owner.SurfaceModel?.Bound ?? Bound3.Empty, Tech.PartMountXfm); }));
        return kids;
    }

    List<VModel> mKids;
}
