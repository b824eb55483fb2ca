namespace Flux;

/// <summary>Shows a fold technology at its frame: the part posed on the machine (red where the stage has errors),
/// the blade line and the jaw made up for the side.</summary>
public class FoldTechVM : VModel
{
	public FoldTechVM(FoldTech tech) : base(tech) => mTech = tech;

	public override void Draw()
	{
		var f = mTech.SimFrame;
		var op = f.Op;
		if (op == null || mTech.Model == null) return;
		var pose = op.GetPoseSheet(f.Step?.FoldLie(f.Lie) ?? 0);
		var shift = f.Step?.PartShiftEx(f.Lie) ?? Matrix3.Identity;
		Lux.Layer = ELayer.Model;
		Lux.Color = f.Stage.State.E() != 0 ? Color32.Red : Color32.Gray(180);
		foreach (var e in pose.Entities)
			foreach (var m in e.EnumMeshes())
			{
				var x = pose[e].XfmToMC * shift;
				var moved = new Mesh3();
				moved.Pts.AddRange(m.Pts.Select(p => p * x));
				moved.Tris.AddRange(m.Tris);
				Lux.DrawMesh(moved);
			}

		// the blade line and the jaw (its length as made up for the side)
		double half = mTech.FMachine.TableLength / 2, jaw = mTech.ENWLengthOf(op.Section) / 2;
		Lux.Color = Color32.Gray(90);
		Lux.Draw(EDraw.Lines, new Point3(-half, 0, 0), new Point3(half, 0, 0));
		Lux.Color = mTech.HasENWComposition(op.Section) ? Color32.Blue : Color32.Red;
		Lux.DrawBox(new Bound3(-jaw, 0, op.Flex.Thickness, jaw, 60, op.Flex.Thickness + 120));
	}

	protected override void OnShow() => mTech.PWatch(OnTechChanged);
	protected override void OnHide() => mTech.PUnwatch(OnTechChanged);

	void OnTechChanged(object sender, EProp prop)
	{
		if (prop is EProp.SimFrame or EProp.SimRebuild) Redraw();
	}

	readonly FoldTech mTech;
}
