/*
 * Editing glob base for flexible grippers. Attaching masks the bend-robot view and the gripper's
 * Base and H mechanisms and creates a BRobotHider; detaching disposes it and sets the same shading
 * back to Off. Import copies arguments from another part's cell gripper through the virtual
 * SetArgs, which subclasses override to adjust values before they are stored.
 */
using System.Windows.Controls;
using static Flux.FX;

namespace Flux;

class BFlexiGripperGlob : Glob
{
	private BRobotHider? mHider;
	protected BCComponent mComp; protected BendTech mTech; protected BFlexiGripper mGrip;
	protected BFlexiGripperGlob(BCComponent comp) : base(comp) { mGrip = (BFlexiGripper)(mComp = comp).Item; mTech = mComp.Owner.Tech; }
	protected IGripSource GripSrc => mTech.SimStage.GetGripSource(EBPhase.ClosedC);
	protected override void OnAttach()
	{
		mTech.Settings.View.ShowBRobot = EShading.Mask;
		SetShading("Base,H", EShading.Mask);
		mHider = new BRobotHider(mTech, GripSrc is not BCPickup);
	}
	protected override void OnDetach()
	{
		mHider?.Dispose();
		mTech.Settings.View.ShowBRobot = EShading.Off;
		SetShading("Base,H", EShading.Off);
	}
	protected void DoImport()
	{
		if (!GetOpenFilename(null, FileDialog.EPath.MappingBend, out var path, null)) return;
		var ok = false;
		try
		{
			var part = FX.LoadPart(path, Part.EFXLoadFlags.All);
			if (part.BendTech?.Cell?.GripperBC is {} comp and {} && mGrip.GetType() == comp.Item.GetType() && mComp.Args.Length == comp.Args.Length)
			{ SetArgs(comp.Args.ToArray()); ok = true; }
		}
		catch {}
		// Any exception while loading ends in this same error as a type or argument-count
		// mismatch.
		if (!ok) { Out(EOut.Error, 4589); return; }
		Redraw(); Glob.Refresh();
	}
	protected virtual void SetArgs(double[] args) => mComp.Args = args;
	private void SetShading(string names, EShading shade)
	{
		foreach (var name in names.SplitCSV())
		{
			var mech = mComp.Mech.FindChild(name);
			if (mech != null) mech.Shading = shade;
		}
	}
}
