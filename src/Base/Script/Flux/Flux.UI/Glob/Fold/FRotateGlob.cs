/*
 * Shows the settings panel and the 3D overlay for one fold rotation stage: the section it rotates
 * into, that section's centering shift, optional intermediate center, speed and grip handling. The
 * constructor fixes the stage, its next section and that section's centering, and every property
 * reads or writes those three objects directly. Setters that change geometry ask the tech to
 * redraw, and the ones that change which fields apply call Refresh. Building the UI also keeps the
 * simulation frame at the end of the rotate phase whenever the section's two-rotation need
 * changes. Prev/Next buttons move through the tech's rotations.
 */
namespace Flux;
using static FZCode.EGrip;
using static Flux.Glob;
using static System.Math;

[Glob(Draw = true)]
class FRotateGlob : FoldGlob
{
	readonly FRotateStage mRot;
	readonly FoldSection mSide1;
	readonly FSideCentering mCen1;
	/// <summary>
	/// The chained assignment stores the stage, then its Next section, then that section's
	/// Centering, so all edits go to the section the rotation leads into.
	/// </summary>
	FRotateGlob(FRotateStage stage) : base(stage, stage.Tech)
	{
		mCen1 = (mSide1 = (mRot = stage).Next).Centering;
	}
	[Used]
	public static FRotateGlob Make(FRotateStage stage) => new(stage);
	[Used]
	public static FRotateGlob? Make(Internal.FoldRotorSelectProxy proxy)
	{
		// Returns null when the tech's current simulated stage is not a rotate stage.
		if (proxy.Tech.SimStage is not FRotateStage rotStage) return null;
		else return new(rotStage);
	}
	#region UI
	public override void GetTips(List<GElement> set)
	{
		Header(XL(mRot.GetType()));
		Separator();
		Info(EGTag.Rotate, RotateDesc);
	}
	public override void GetUI(List<GElement> set)
	{
		// Assigning here moves the simulation frame only when the two-rotation need has changed
		// since the last build; the first build always moves it because mNeedsTwo starts out null.
		NeedsTwoRotations = mSide1.NeedsTwoRotations;
		Text(EGTag.Rotate, nameof(RotateDesc), Markdown: true);
		if (mSide1.HandlingSwitchable)
			Choices(EGTag.Handling, nameof(Handling), nameof(Handlings), searchable: true);
		Number(EGTag.XOffset, nameof(XCenter), -1500, 1500, 10, 0, 882);
		DRange yRange = new(-1500, 1500);
		// With a C-type rotor and claw grip the Y maximum is capped below the rotor's travel:
		// rotor max 1200 and hub Y 400 give a maximum of 799 instead of 1500.
		if (mTech.FMachine.HasCTypeRotor && mSide1.GripType == EClaw)
		{
			double hubY = mSide1.Ops[0].HubAt0.Org.Y + mSide1.DYPushIn;
			double rotY = ((FoldMachine7K)mTech.FMachine).RotorY.Max;
			yRange.Max = (rotY - hubY - 1).RoundN();
		}
		Number(EGTag.YOffset, nameof(YCenter), yRange.Min, yRange.Max, 10, 0, 883);
		Button(EGTag.Propagate, PropagateCenter, 884);
		// The cosine is below -0.5 only when the headings differ by more than 120° (up to 240°),
		// so a 180° turn offers the intermediate center and a 90° turn does not.
		if (mSide1.RotCenterDifferent && Cos(mRot.Prev.Heading - mRot.Next.Heading) < -0.5)
		{
			CheckBox(EGTag.UseInterCenter, nameof(UseInterCenter));
			if (UseInterCenter)
			{
				Number(EGTag.InterCenterX, nameof(XOffsetIC), -1000, 1000, 10, 0, 1020);
				Number(EGTag.InterCenterY, nameof(YOffsetIC), -1000, 1000, 10, 0, 1021);
			}
		}
		Number(EGTag.SpeedPercent, nameof(SpeedPercent), 1, 100);
		// The upper bound stays just under Steps.Count, so the slider value never reaches a step
		// index past the last one.
		Slider(EGTag.Simulate, nameof(mTech.SimulateLie), 0, mRot.Steps.Count - 0.0001, mTech);
		AddMaskErrorUI(mRot);
		Button("Plan", () => mRot.Plan.Dump());
		if (mTech.Rotations.Count > 1)
		{
			Navigate(GNavigate.EDir.Prev, EGTag.PrevSection, () => Goto(-1), 4949);
			Navigate(GNavigate.EDir.Next, EGTag.NextSection, () => Goto(+1), 4948);
		}
	}
	public override void OnDraw()
	{
		var frame = mTech.SimFrame;
		var simStep = frame.Step;
		var poseSheet = mTech.CreatePoseSheet(simStep.Op.SeqNo, simStep.FoldLie(frame.Lie));
		var real = mTech.Center * poseSheet[mTech.Model.Baseplane].Xfm;
		var hypo = simStep.HubPosition(frame.Lie);
		// m carries the posed tech center onto the step's hub position, so everything drawn
		// through m is placed relative to the hub.
		var m = Matrix3.Between(real, hypo);

		Lux.Color = BA.Clr(192, 192, 198);
		foreach (var section in mTech.UnskippedSections)
		{
			var op = section.Ops.Final();
			var mgp = op.Flexes[0].Socket.Org * poseSheet[op.Flexes[0]].Xfm * m;
			Lux.Layer = ELayer.Geo;
			Lux.DrawBillboardCircle(mgp, 20);
			Lux.Layer = ELayer.Bbd;
			Lux.DrawBillboardText(section.Name, mgp, 12);
		}

		#region Interpolate Rotation-Translation Target Centers

		Lux.Layer = ELayer.BaseTrackPaths;
		Lux.Color = BA.Clr(255, 255, 0);
		var baseplane = mTech.Model.Baseplane;
		var cen1rm = mTech.Centering.Center * poseSheet[baseplane].Xfm * m;
		var cen1rw = cen1rm.Org;
		var cen1rmcq = cen1rw.WithZ(mTech.Thickness + 1);
		// The marker points lie 40 units out on both diagonals at Thickness + 1, which keeps them
		// above the sheet surface.
		Point3[] cen1 = [cen1rmcq.Move(40, 40, 0), cen1rmcq.Move(-40, -40, 0), cen1rmcq.Move(40, -40, 0), cen1rmcq.Move(-40, 40, 0)];
		using (new LuxNoHLR()) Lux.Draw(EDraw.Plines, cen1);

		#region Interpolate Rotation-Translation Curve

		List<Vector2> shiftList = new();
		// Points are collected in the order previous section's shift, intermediate center, own
		// shift, and the polyline drawn below follows that order. Each shift is rotated by minus
		// its own centering's Theta.
		if (mSide1.NeedsTwoRotations || mSide1.UseInterCenter)
		{
			var prevSide = mSide1.PrevSide;
			if (prevSide != null)
			{
				var prevCen1 = prevSide.Centering;
				shiftList.Add(prevCen1.CenterShift.Rotated(-prevCen1.Theta));
			}
		}
		if (mSide1.UseInterCenter)
			shiftList.Add(mCen1.InterCenter.Rotated(-mCen1.Theta));
		shiftList.Add(mCen1.CenterShift.Rotated(-mCen1.Theta));
		// Each shift is mapped onto the centering frame's X and Y axes around the lifted center.
		var cenPoints = shiftList.Select(a => cen1rmcq + cen1rm.VecX * a.X + cen1rm.VecY * a.Y).ToList();
		foreach (var cenPoint in cenPoints)
		{
			// A radius-51 circle is drawn around each center point, flattened to Thickness + 1.
			var arc = Pline.MakeCircle(Geo.P2(cenPoint.X, cenPoint.Y), 51).Discretize(0.1).ToList();
			Lux.Draw(EDraw.Lines, arc.Select(a => Geo.P3(a.X, a.Y, mTech.Thickness + 1)));
		}
		Lux.Draw(EDraw.Pline, cenPoints);

		#endregion

		#endregion
	}
	#endregion
	#region Properties

	string RotateDesc => mRot.Prev.Name + " -> " + mRot.Next.Name;

	Vector2 Center
	{
		get => mSide1.CenterShift;
		// Changing the shift can change whether two rotations are needed, so that is re-evaluated
		// before the full redraw.
		set { mSide1.CenterShift = value; NeedsTwoRotations = mSide1.NeedsTwoRotations; mTech.Redraw(full: true); }
	}
	double XCenter
	{
		get => Center.X;
		set => Center = Geo.V2(value, YCenter);
	}
	double YCenter
	{
		get => Center.Y;
		set => Center = Geo.V2(XCenter, value);
	}
	/// <summary>
	/// Copies this section's shift to every later unskipped section, turned by the difference in
	/// Theta: shift (100, 0) with Theta 0, copied to a section with Theta 90°, becomes (0, 100).
	/// </summary>
	void PropagateCenter()
	{
		foreach (var section in mTech.UnskippedSections.After(mSide1))
		{
			var currShift = mSide1.CenterShift;
			var currTheta = mSide1.Centering.Theta;
			var nextTheta = section.Centering.Theta;
			section.CenterShift = currShift.Rotated(nextTheta - currTheta);
		}
		mTech.Redraw(full: false);
	}

	bool UseInterCenter
	{
		get => mSide1.UseInterCenter;
		// Refresh rebuilds the UI so the intermediate-center fields appear or disappear.
		set { mSide1.UseInterCenter = value; Refresh(); mTech.Redraw(full: false); }
	}
	Vector2 OffsetIC
	{
		get => mCen1.InterCenter;
		set { mCen1.InterCenter = value; mTech.Redraw(full: true); }
	}
	double XOffsetIC
	{
		get => OffsetIC.X;
		set => OffsetIC = Geo.V2(value, YOffsetIC);
	}
	double YOffsetIC
	{
		get => OffsetIC.Y;
		set => OffsetIC = Geo.V2(XOffsetIC, value);
	}
	double SpeedPercent
	{
		get => mCen1.Speed;
		// Rounds to the nearest integer inside 1 to 100: 49.6 gives 50, 0.2 gives 1.
		set => mCen1.Speed = (int)(value + 0.5).Clamp(1, 100);
	}

	int Handling
	{
		// Claw maps to choice 1 and every other grip type to 0; setting any value other than 1
		// selects Guide.
		get => mSide1.GripType == EClaw ? 1 : 0;
		set { mSide1.GripType = value == 1 ? EClaw : EGuide; Refresh(); }
	}
	string[] Handlings => XLSplit(4873);

	bool NeedsTwoRotations
	{
		set
		{
			if (mNeedsTwo is { } x && x == value) return;
			mNeedsTwo = value;
			var r = (Internal.FSRotateEx)mRot[EFPhase.Rotate];
			// Restarts the simulation at the largest lie of the rotate phase's last rotation.
			mTech.SimFrame = new(r, r.RotateLies.Last().Max);
		}
	}
	bool? mNeedsTwo;

	void Goto(int delta)
	{
		var rots = mTech.Rotations;
		// Steps delta positions from this stage through Rotations, then makes that rotation both
		// the simulated frame and the selection.
		int index = rots.IndexOf(mRot).Wrap(rots.Count, delta);
		mTech.SimFrame = new(rots[index]);
		BHub.Selection = rots[index];
	}
	#endregion
}
