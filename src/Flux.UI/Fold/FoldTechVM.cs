using Flux.Internal;

namespace Flux;

/// <summary>Shows a fold technology at its frame: the part posed on the machine (red where the stage has errors),
/// and as children the machine's tools at that frame (the upper jaw made up for the side of a fold, the blade, the gripper,
/// the rotor, the back gauges at loading), each holding the proxy its panel edits when it is picked.</summary>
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
	}

	public override VModel GetChildVM(int n) => n < Tools.Count ? Tools[n] : null;

	/// <summary>The tools at the frame shown (made again when the frame changes, their proxies holding it)</summary>
	List<VModel> Tools => mTools ??= [new TrimObjVM(new UpperJawSelectProxy(mTech), DrawJaw), new TrimObjVM(new FoldBladeSelectProxy(mTech), DrawBlade),
									  new TrimObjVM(new FoldGripperSelectProxy(mTech), DrawGripper),
									  .. mTech.Rotary ? [new TrimObjVM(new FoldRotorSelectProxy(mTech), DrawRotor)] : new List<VModel>(),
									  new TrimObjVM(new FoldBGSelectProxy(mTech), DrawBackGauges)];
	List<VModel> mTools;

	/// <summary>The upper jaw of a fold, its length as made up for the side (red when it cannot be)</summary>
	void DrawJaw()
	{
		if (mTech.SimStage is not FoldOp op) return;
		double jaw = mTech.ENWLengthOf(op.Section) / 2, t = op.Flex.Thickness;
		Lux.Color = mTech.HasENWComposition(op.Section) ? Color32.Blue : Color32.Red;
		Lux.DrawBox(new Bound3(-jaw, -60, t, jaw, 0, t + 120));
	}

	/// <summary>The blade along the table, in front of the blade line under the sheet</summary>
	void DrawBlade()
	{
		double half = mTech.FMachine.TableLength / 2;
		Lux.Color = Color32.Gray(90);
		Lux.DrawBox(new Bound3(-half, 5, -60, half, 30, -1));
	}

	/// <summary>The gripper's pad where it holds the part</summary>
	void DrawGripper()
	{
		var f = mTech.SimFrame;
		if (f.Step is not { } step || f.Op is not { } op) return;
		var p = step.GripperPosEx(f.Lie);
		double w = op.Section.Gripper.HalfWidth, t = op.Flex.Thickness;
		Lux.Color = Color32.Gray(140);
		Lux.DrawBox(new Bound3(p.X - w, p.Y - 80, p.Z + t, p.X + w, p.Y, p.Z + t + 60));
	}

	/// <summary>The rotor on the part's hub</summary>
	void DrawRotor()
	{
		var f = mTech.SimFrame;
		if (f.Step is not { } step || f.Op is not { } op) return;
		var p = step.Rotor(f.Lie);
		double t = op.Flex.Thickness;
		Lux.Color = Color32.Gray(110);
		Lux.DrawBox(new Bound3(p.X - 60, p.Y - 60, t + 5, p.X + 60, p.Y + 60, t + 150));
	}

	/// <summary>The back gauges the part is pushed against at loading</summary>
	void DrawBackGauges()
	{
		if (mTech.SimStage is not FLoadStage load) return;
		Lux.Color = Color32.Gray(60);
		foreach (Point3 p in new[] { load.BackGauge.Left, load.BackGauge.Right }.Select(a => (Point3)a).Where(a => !a.IsNil))
			Lux.DrawBox(new Bound3(p.X - 10, p.Y - 20, 0, p.X + 10, p.Y, 40));
	}

	protected override void OnShow() => mTech.PWatch(OnTechChanged);
	protected override void OnHide() => mTech.PUnwatch(OnTechChanged);

	void OnTechChanged(object sender, EProp prop)
	{
		if (prop is not (EProp.SimFrame or EProp.SimRebuild)) return;
		var old = mTools;
		mTools = null;
		old?.ForEach(a => a.Removed(this));
		ChildAdded();
		Redraw();
	}

	readonly FoldTech mTech;
}
