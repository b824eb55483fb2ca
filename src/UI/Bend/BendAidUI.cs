/*
 * Provides the property panels and drag operations for editing the current bend's bend aids, bend
 * table, sheet-support table and clamps. Each panel binds its controls by `nameof` to private
 * properties. Most setters write into the simulated op's or setup's settings and set `CodeDirty`.
 * Switching the item being edited goes through `BHub.Selection`. A left-drag over the matching
 * model creates a dragger that moves the proxy and, on finish, calls back into its panel and marks
 * an undo step. Hover markers are kept in a `PtArrow` property that redraws only when the point
 * changes, and `OnDraw` renders them. The panels that watch tech property changes register in
 * `OnAttach` and unregister in `OnDetach`.
 */
using static System.Math;

namespace Flux;

#region BAGlob

/// <summary>
/// Panel for one bend aid of the simulated op; `mVecX`/`mVecY` are chosen in `OnDraw` from the view
/// direction and later span the drag plane in `OnMouseOverVM`, and `mptArrow` is Nil whenever no
/// hover marker is shown.
/// </summary>
[Glob(Draw = true, Mouse = EMouse.L_P | EMouse.L_DP)]
class BendAidProxyGlob(BendAidProxy proxy) : Glob(proxy) {
	bool mShowBASurfs;
	/// <summary>
	/// Lazily filled by `Indices` and reused afterwards.
	/// </summary>
	string[] _indices;
	readonly BendAidProxy mProxy = proxy;
	readonly BendTech mTech = proxy.Tech;
	readonly BendOp mOp = proxy.Tech.SimOp;
	readonly BendMachine mMC = proxy.Tech.BMachine;
	Vector3 mVecX, mVecY;
	Point3 mptArrow = Point3.Nil;

	protected override void OnAttach() {
		// Only a phase strictly between Q and R1 is left as is; any other phase triggers a
		// simulation up to R1.
		EBPhase phase = mTech.SimStep.Phase;
		if( phase <= EBPhase.Q || phase >= EBPhase.R1 )
			mTech.SimulateTo(EBPhase.R1);                           // need stroke & floor positions
		// Must stay paired with the `PUnwatch` in `OnDetach`, or the tech would keep calling a
		// detached panel.
		mTech.PWatch(OnTechPropChanged);
	} //ef

	protected override void OnDetach() {
		mTech.PUnwatch(OnTechPropChanged);
	} //ef

	public override void GetUI(List<GElement> set) {
		Header($"{"XLBend.1.BAHead".XL()} • #{mOp.SeqNo + 1}");
		Choices(EGTag.Index, nameof(Index), nameof(Indices));
		//
		DRange stroke = mProxy.Stroke.Translated(mMC.NCXCenter);
		DRange lift = mProxy.LiftStroke;
		// Position fields and the Active check box are enabled only when the selected aid is of
		// Bend kind.
		bool isBend = mMC.BendAids[mProxy.Index].Kind == BendAidDef.EKind.Bend;
		NumberPair(EGTag.BAPos, nameof(XPos), stroke.Min, stroke.Max, 10, ",", EGTag.BALiftPos, nameof(ZPos), lift.Min, lift.Max, 1, enable: isBend);
		CheckBox(EGTag.UseBA, nameof(Active), isBend);
		Button(EGTag.BAAutoPlace, AutoPlaceBA);
		//
		BendAidDef bad = mMC.BendAids.First(a => a.Kind != BendAidDef.EKind.Bend);
		// With advanced control in Return mode, the down speed and the safety stop angle are
		// hidden.
		bool isAdv = bad.AdvancedControl && BAMethod == EBAMethod.Return;
		if( bad.CanChangeForwardSpeed || !isAdv )
			using( new Expander(this, EGTag.BASpeed, false) ) {
				if( bad.CanChangeForwardSpeed )
					Number(EGTag.BAUpSpeed, nameof(BAUpSpeed), 10, 70, visible: false);
				if( !isAdv )
					Number(EGTag.BADownSpeed, nameof(BADownSpeed), 1, 23, visible: false);
				if( mTech.Ops.Count > 1 )
					Button(EGTag.BAAllBends, SetAllBends);
			}
		if( bad.CanStopAtReturn || bad.AdvancedControl )
			using( new Expander(this, EGTag.Advanced, false) ) {
				if( bad.AdvancedControl ) {
					// The `BAMethod` setter calls `Refresh`, so this switch is rebuilt to show the
					// fields of the newly chosen method.
					Choices(EGTag.BAMethod, nameof(BAMethod), true, false);
					switch( BAMethod ) {
					case EBAMethod.Special:
						Number(EGTag.BATiltAngle, nameof(TiltAngle), -20, 20, visible: false);
						Number(EGTag.BATiltSpeed, nameof(TiltSpeed), 1, 23, visible: false);
						Number(EGTag.BADecompression, nameof(ExtraDecompression), 0, 9, visible: false);
						break;
					case EBAMethod.Return:
						Number(EGTag.BAStaticAngle, nameof(StaticAngle), 0, bad.MaxAngle, visible: false);
						Number(EGTag.BAStaticSpeed, nameof(StaticSpeed), 1, 23, visible: false);
						break;
					}
				}
				if( bad.CanStopAtReturn && !isAdv )                 // AdvSpring plus Ret-Spr also has this parameter set !!
					Number(EGTag.SafetyStopAngle, nameof(SafetyStopAngle), 0, 20, visible: false);
			}
		if( BA.DeveloperMC && !BA.Testing )
			set.Add(new GCheckBox("Surfaces", false, b => ShowBASurfs = b) { Developer = true });
		//
		if( mTech.Ops.Count > 1 ) {
			Navigate(GNavigate.EDir.Prev, EGTag.PrevOp, () => NextBend(-1));
			Navigate(GNavigate.EDir.Next, EGTag.NextOp, () => NextBend(+1));
		} //fi
	} //ef

	public override void OnMouseOverVM(EMouse em) {
		// Picking is skipped while a drag is running, so `pd` is then null and the marker is
		// cleared.
		PickData pd = GLMouse.IsDragging ? null : Lux.Pick();
		PtArrow = Point3.Nil;
		if( pd == null ) return;
		//
		object m = pd?.VModel?.Obj;
		// The marker and drag apply only when the picked mechanism's selection proxy is this very
		// proxy object.
		object o = (m as Mechanism)?.SelectionProxy;
		if( o != mProxy ) return;
		//
		if( em == EMouse.L_DG ) {            // drag the block in the plane parallel to screen
			Point3 pt = pd.PtWorld;
			PlaneDef plane = new(pt, pt + mVecX, pt + mVecY);
			// The drag plane passes through the hit point and is spanned by the axes chosen in the
			// last `OnDraw`; `Refresh` runs when the drag finishes.
			new BADragger(mProxy, plane, Refresh);
			return;
		} //fi
		//
		BendOp bop = mTech.SimOp;
		Point2 cpt = mProxy.Center;
		// Marker X is the aid centre plus the op's mapping X and the middle of its full X span; Z
		// sits at die height.
		PtArrow = new Point3(cpt.X + bop.MappingPt.X + bop.XFullSpan.Mid, cpt.Y, bop.DieHeight);
	} //ef

	public override void OnDraw() {
		if( !PtArrow.IsNil ) {
			Line3 ray = Lux.GetRay();
			// Absolute components with a 0.85 threshold pick the plane: mostly along Y gives X/Z,
			// mostly along X gives Y/Z with a Circular3 marker, otherwise X/Y with an Observer
			// marker.
			Vector3 vect = (ray.End - ray.Start).Normalized();
			vect = new Vector3(Abs(vect.X), Abs(vect.Y), Abs(vect.Z));
			mVecX = Vector3.XAxis;
			mVecY = Vector3.YAxis;
			//
			EMarker2D kind = EMarker2D.Observer;
			if( vect.Y > 0.85 )
				mVecY = Vector3.ZAxis;
			else if( vect.X > 0.85 ) {
				mVecX = Vector3.YAxis;
				mVecY = Vector3.ZAxis;
				kind = EMarker2D.Circular3;
			} //fi
			//
			Lux.Layer = ELayer.Axes;
			CoordSystem cs = new(PtArrow, mVecX, mVecY);
			// Size is divided by pixels per mm so the marker keeps roughly the same on-screen size
			// at any zoom.
			Lux.DrawMarker(kind, cs, 10 / Lux.UIScene.PixelsPerMM);
			Lux.Layer = ELayer.Model;
		} //fi
		//
		if( mShowBASurfs ) {
			BendMachine bm = mTech.BMachine;
			BendAidDef bad = bm.BendAids[Index];
			Lux.Color = Color32.Yellow;
			Lux.ColorStencil = true;
			// The yellow box spans the aid's `XExtent` and the orange box its table X range, both
			// shifted by `Pos.X`, from 50 below up to `Pos.Z` plus die height.
			Lux.DrawBox(new Bound3(bad.XExtent.Min + Pos.X, bad.Table.YMin, Pos.Z + mOp.DieHeight, bad.XExtent.Max + Pos.X, bad.Table.YMax, Pos.Z - 50f + mOp.DieHeight));
			Lux.Color = Color32.Orange;
			Lux.DrawBox(new Bound3(bad.Table.XMin + Pos.X, bad.Table.YMin, Pos.Z + mOp.DieHeight, bad.Table.XMax + Pos.X, bad.Table.YMax, Pos.Z - 50f + mOp.DieHeight));
			Lux.ColorStencil = false;
			Lux.Layer = ELayer.Model;       // restore
		} //fi
	} //ef

	// Accessors:
	bool Active {                           // cannot be put into a VM property 'cos Pos return a struct instead of an object
		get => Pos.Enabled;
		set {
			Pos.Enabled = value;
			mTech.CodeDirty = true;
		} //set
	} //p

	BendAidPos Pos => mOp.BAPos[Index];

	bool ShowBASurfs {
		set {
			mShowBASurfs = value;
			Redraw();
		} //set
	} //p

	int Index {
		get => mProxy.Index;
		// Selects a new proxy for the chosen aid instead of changing this panel's proxy.
		set => BHub.Selection = new BendAidProxy(mTech, value);
	} //p

	/// <summary>
	/// One-based labels, e.g. `BACount` 3 gives "1","2","3".
	/// </summary>
	string[] Indices => _indices ?? (_indices = IntExtensions.Generate(mMC.BACount).Select(a => (a + 1).ToString()).ToArray());

	EBAMethod BAMethod {
		get => mOp.Settings.BAMethod;
		set {
			mOp.Settings.BAMethod = value;
			// Changing the method also marks the op dirty at DFE with the BendAid flag, then
			// rebuilds the panel.
			mOp.Dirty(EBStatus.DFE, EBDirty.BendAid);
			mTech.CodeDirty = true;
			Refresh();
		} //set
	} //p

	double XPos {
		get => Pos.X + mMC.NCXCenter;
		set {
			// Stores the position back without the NC shift: with `NCXCenter` 1500, entering 1600
			// stores 100.
			mProxy.X = (float)(value - mMC.NCXCenter);
			Refresh();
		} //set
	} //p

	double ZPos {
		get => Pos.Z;
		set => Pos.Z = (float)value;
	} //p

	float BAUpSpeed {
		get => mOp.Settings.BAUpSpeed;
		set {
			mOp.Settings.BAUpSpeed = value;
			mTech.CodeDirty = true;
		} //set
	} //p

	float BADownSpeed {
		get => mOp.Settings.BADownSpeed;
		set {
			mOp.Settings.BADownSpeed = value;
			mTech.CodeDirty = true;
		} //set
	} //p

	float SafetyStopAngle {
		get => mOp.Settings.SafetyStopAngle;
		set {
			mOp.Settings.SafetyStopAngle = value;
			mTech.CodeDirty = true;
		} //set
	} //p

	float TiltAngle {
		get => mOp.Settings.BATiltAngle;
		set {
			mOp.Settings.BATiltAngle = value;
			mTech.CodeDirty = true;
		} //set
	} //p

	float TiltSpeed {
		get {
			// Reading has a side effect: a zero tilt speed is replaced and stored as a tenth of
			// the down speed, e.g. 20 gives 2.
			if( mOp.Settings.BATiltSpeed.EQ(0) )
				mOp.Settings.BATiltSpeed = (float)(mOp.Settings.BADownSpeed * 0.1);
			return mOp.Settings.BATiltSpeed;
		} //get
		set {
			mOp.Settings.BATiltSpeed = value;
			mTech.CodeDirty = true;
		} //set
	} //p

	float ExtraDecompression {
		get => mOp.Settings.BADecompression;
		set {
			mOp.Settings.BADecompression = value;
			mTech.CodeDirty = true;
		} //set
	} //p

	float StaticAngle {
		get => mOp.Settings.BAStaticAngle;
		set {
			mOp.Settings.BAStaticAngle = value;
			// Unlike the other speed setters, this one also marks the op dirty at DFE.
			mOp.Dirty(EBStatus.DFE);
			mTech.CodeDirty = true;
		} //set
	} //p

	float StaticSpeed {
		get {
			// Same defaulting as `TiltSpeed`: zero becomes a tenth of the down speed and is
			// stored.
			if( mOp.Settings.BAStaticSpeed.EQ(0) )
				mOp.Settings.BAStaticSpeed = (float)(mOp.Settings.BADownSpeed * 0.1);
			return mOp.Settings.BAStaticSpeed;
		} //get
		set {
			mOp.Settings.BAStaticSpeed = value;
			mTech.CodeDirty = true;
		} //set
	} //p

	// Commands:
	void AutoPlaceBA() {
		mOp.BAPlacer.DoPlace();
		mTech.CodeDirty = true;
		Refresh();
	} //ef

	void SetAllBends() {
		// Copies only the up and down speeds to every other op.
		foreach( BendOp bop in mTech.Ops.Except(mOp) ) {
			bop.Settings.BAUpSpeed = mOp.Settings.BAUpSpeed;
			bop.Settings.BADownSpeed = mOp.Settings.BADownSpeed;
		} //rof
		mTech.CodeDirty = true;
	} //ef

	void NextBend(int n) {
		// After changing stage, the selection is cleared and re-set so the panel follows the new
		// simulated op.
		mTech.NextStage(n);
		ResetOp();
	} //ef

	void OnTechPropChanged(object sender, EProp prop) {
		if( prop == EProp.SimStep ) {
			// Reacts only to SimStep: with no op or a skipped op, nothing stays selected.
			if( mTech.SimOp == null || mTech.SimOp.IsSkipped )
				BHub.ClearSelection();                  // testing iff phase below Z
			else
				ResetOp();
		} //fi
	} //p

	void ResetOp() {                        // force a change event: clear & re-set the selection
		BHub.ClearSelection();
		BHub.Selection = mProxy;
	} //ef
	// Props:
	Point3 PtArrow {
		get => mptArrow;
		set {
			// Skips the redraw when the point is unchanged, including Nil to Nil.
			if( mptArrow.IsNil && value.IsNil )
				return;
			if( mptArrow.EQ(value) )
				return;
			mptArrow = value;
			Redraw();
		} //set
	} //p
} //class BendAidProxyGlob

/// <summary>
/// Panel for choosing the bend table position, exposed to the UI as an int index.
/// </summary>
class BendTableGlob(BendTableProxy btb) : Glob(btb) {
	readonly BendTech mTech = btb.Tech;

	public override void GetUI(List<GElement> set) {
		Choices(EGTag.TableConfig, nameof(NVariant), nameof(Variants), true);
	} //ef

	int NVariant {
		get => (int)mTech.Settings.BTablePosition;
		set => mTech.Settings.BTablePosition = (EBTablePosition)value;
	} //p

	/// <summary>
	/// Labels for enum values 0 to 2, so the index matches `NVariant`.
	/// </summary>
	string[] Variants => 3.Generate<string>(a => ((EBTablePosition)a).XL()).ToArray();
} //class BendTableGlob

#endregion BAGlob

#region Dragger
/// <summary>
/// Moves a bend aid in X and Z by the pointer's offset from the anchor, relative to the position
/// captured at construction.
/// </summary>
[DragOp]
class BADragger : DragInPlane {
	readonly BendAidProxy mProxy;
	readonly double[] mZLevels;
	readonly Vector2 mOldPos;
	readonly Action mOnFinished;

	public BADragger(BendAidProxy proxy, PlaneDef def, Action onFinished) : base(def) {
		mProxy = proxy;
		mOldPos = new(mProxy.X, mProxy.Z);
		mOnFinished = onFinished;
		mZLevels = mProxy.Tech.SimOp.BAPlacer.ZLevels;
	} //c'tor

	protected override void Action(DragOperation.EAct act) {
		switch( act ) {
		case DragOperation.EAct.Move:
			// Offsets are added to the start position, so repeated Move events never accumulate.
			double x = (mOldPos.X + Pt.X - Anchor.X).RoundN();        // to mm
			double z = mOldPos.Y + Pt.Z - Anchor.Z;                    // careful here: should not move in other dims
			// Z takes the first level in `mZLevels` within four pick-box widths; later levels are
			// not checked.
			foreach( double zi in mZLevels ) {
				if( zi.EQ(z, 4 * FX.PickBoxF) ) {           // Z pos sticks to nearest legal Z level
					z = zi;
					break;
				} //fi
			} //rof
			// Clamping runs after snapping, so a snapped level outside the lift stroke is still
			// limited.
			mProxy.X = x.Clamp(mProxy.Stroke);
			mProxy.Z = z.Clamp(mProxy.LiftStroke);
			break;
		case DragOperation.EAct.Finish:
			// The panel callback runs before the undo step is marked.
			mOnFinished();
			Undo.Mark("XLBend.5.BALift".XL());
			break;
		} //able
	} //ef
} //class BADragger

#endregion Dragger

#region SSTABLEGLOB
/// <summary>
/// Panel for the sheet-support table of the simulated op, with Y wagon choice and Z height.
/// </summary>
class SSTableGlob : Glob {
	readonly BendMachine.SSTableConfig mCfg;
	readonly BendTech mTech;
	double mZDie;
	BendOp mOp;
	string[] YPoses = "XLSSTable.1.Table,XLSSTable.1.Wagon".XLSplit();

	public SSTableGlob(SSTableProxy proxy) : base(proxy) {
		mTech = proxy.Tech;
		mCfg = mTech.BMachine.SSConfig;
		// Turns on bend aid shading if it is off, so the table is visible while edited.
		if( !mTech.Settings.View.ShowBendAid.On() )
			mTech.Settings.View.ShowBendAid = EShading.RawB;
		mOp = mTech.SimOp;
	} //c'tor

	protected override void OnAttach() { 
		mTech.PWatch(OnTechPropChanged);
	} //ef

	protected override void OnDetach() {
		mTech.PUnwatch(OnTechPropChanged);
	} //ef

	void OnTechPropChanged(object sender, EProp prop) {
		if( prop == EProp.SimStep ) {
			if( mTech.SimOp == null || mTech.SimOp.IsSkipped )
				BHub.ClearSelection();                  // testing iff phase below Z
			else
				Refresh();
		} //fi
	} //p

	public override void GetUI(List<GElement> set) {
		// `mOp` and `mZDie` are re-read on every rebuild, because stage navigation changes the
		// simulated op.
		mOp = mTech.SimOp;
		mZDie = mOp.DieHeight;
		Header($"{"XLSSTable.1.SSHead".XL()} • #{mOp.SeqNo + 1}");
		if( mCfg.CanMoveinY )
			Choices(EGTag.SSWagon, nameof(YPos), nameof(YPoses));
		// Z is shown relative to die height, so the stroke bounds are shifted by the same amount.
		Number(EGTag.SSTable, nameof(ZPos), mCfg.ZStroke.Min - mZDie, mCfg.ZStroke.Max - mZDie);
		//
		if( mTech.Ops.Count > 1 ) {
			Navigate(GNavigate.EDir.Prev, EGTag.PrevOp, () => NextBend(-1));
			Navigate(GNavigate.EDir.Next, EGTag.NextOp, () => NextBend(+1));
		} //fi
	} //ef

	int YPos {
		// Index 0 when the current Y is below the stroke middle, else 1.
		get => mOp.SSTablePos.Y < mCfg.YStroke.Mid ? 0 : 1;
		set {
			double y = value == 0 ? mCfg.YStroke.Min : mCfg.YStroke.Max;
			// The Y choice is applied to every op, keeping each op's own Z.
			foreach( BendOp bop in mTech.Ops ) {
				Point3 p = bop.SSTablePos;
				p.Y = y;
				SetPos(bop, p);
			} //rof
			mTech.Redraw();
		} //set
	} //p

	double ZPos {
		get => mOp.SSTablePos.Z - mZDie;
		set {
			Point3 p = mOp.SSTablePos;
			// X is set to 0, and the absolute Z is clamped to the stroke: die 100 and entry 20
			// give 120 if in range.
			SetPos(mOp, new Point3(0, p.Y, (value + mZDie).Clamp(mCfg.ZStroke)));
			mTech.Redraw();
		} //set
	} //p

	void NextBend(int n) {
		mTech.NextStage(n);
		Refresh();
	} //ef

	void SetPos(BendOp op, Point3 pos) {
		op.SSTablePos = pos;
		BendMachine.SSTableConfig sstc = mOp.Tech.BMachine.SSConfig;
		// Counts as supporting when Z is within 1 of the op's table Z at that Y and not at the
		// stroke minimum.
		op.IsSheetSupported = pos.Z.EQ(op.GetSSTableZ(pos.Y), 1) && !pos.Z.EQ(sstc.ZStroke.Min);
	} //p
} //class SSTableGlob
#endregion

#region ClampProxyGlob

/// <summary>
/// Panel for one clamp of a bend setup; `mPositions` caches the setup's clamp positions and is
/// re-read by `Reload` after a drag.
/// </summary>
[Glob(Draw = true, Mouse = EMouse.L_P | EMouse.L_DP)]
class ClampProxyGlob : Glob {
	double mOffset;
	readonly ClampProxy mProxy;
	readonly BendSetup mSetup;
	readonly double mClampWidth;
	readonly double mClampYPos;
	readonly double mClampZPos;
	readonly double mClampDefPos;
	float[] mPositions;
	readonly BendMachine.ClampDef mClampDef;
	readonly BendMachine mMachine;
	EMarker2D mMarker;
	int mTotalClampCnt;
	Point3 mptArrow = Point3.Nil;

	ClampProxyGlob(ClampProxy proxy) : base(proxy) {
		mProxy = proxy;
		mSetup = mProxy.Setup;
		mPositions = mProxy.Setup.ClampPos;
		mMachine = mSetup.Owner.BMachine;
		mClampDef = mMachine.Clamp;
		mClampWidth = mClampDef.MinPitch;
		mTotalClampCnt = mClampDef.Count;
		Bound3 b = mMachine.ClampMesh.Bound;
		mClampYPos = b.YMin - 10;                           // 10 mm behind the inner edge of holder
		// Half the clamp mesh height, added to the ram position to place markers.
		mClampZPos = (b.ZMax - b.ZMin) / 2;
		mClampDefPos = (float)mMachine.DefaultClampPos[mProxy.Id];
	} //c'tor
	public static Glob Make(ClampProxy proxy) {
		BendMachine.ClampDef def = proxy.Setup.Owner.BMachine.Clamp;
		// Machines with one clamp or none get no panel.
		return def.Count <= 1 ? null : new ClampProxyGlob(proxy);
	} //p

	public override void GetUI(List<GElement> set) {
		Number(EGTag.Offset, nameof(Offset),
			mProxy.MinPosition - mClampDefPos, mProxy.MaxPosition - mClampDefPos, visible: false);
		// The last argument is true when every clamp is placed (Add) or only one remains (Remove).
		Button(EGTag.ClampAdd, Add, "XLBend.1.ClampAdd", mSetup.ClampCount == mTotalClampCnt);
		Button(EGTag.ClampRemove, Remove, "XLBend.1.ClampRemove", mSetup.ClampCount == 1);
		Button(EGTag.ResetClampPos, Reset);
		if( mSetup.ClampPos.Length > 1 ) {
			Navigate(GNavigate.EDir.Prev, EGTag.PrevOp, () => Shift(-1), "XLBend.1.ClampDef");
			Navigate(GNavigate.EDir.Next, EGTag.NextOp, () => Shift(+1), "XLBend.1.ClampPrev");
		} //fi
		Navigate(GNavigate.EDir.Up, EGTag.EditSetup, mSetup);
		Navigate(GNavigate.EDir.Down, EGTag.EditMounts, EditMounts, "XL.LoadPDie.1.MountEdit");
	} //ef

	public override void OnMouseOverGElem(GElement elem) {
		switch( elem.Tag ) {
		case EGTag.ClampAdd:
			if( mSetup.ClampCount == mTotalClampCnt ) {
				PtArrow = Point3.Nil;
			} else {
				(_, float x) = NextPos();
				PtArrow = Geo.P3(x, mClampYPos, mProxy.RamPosition + mClampZPos);
				mMarker = EMarker2D.CheckMark;
			} //fi
			break;
		case EGTag.ClampRemove:
			// Markers sit at the clamp's mid-width: its position plus half the minimum pitch.
			PtArrow = Geo.P3(mPositions[mProxy.Id] + mClampWidth / 2, mClampYPos, mProxy.RamPosition + mClampZPos);
			mMarker = EMarker2D.CrossMark;
			break;
		default:
			PtArrow = Point3.Nil;
			break;
		} //able
	} //ef

	public override void OnMouseOverVM(EMouse em) {
		PickData pd = GLMouse.IsDragging ? null : Lux.Pick();       // must not access 3D while drag is on
		object o = (pd?.XfmSrc?.Obj as ClampProxy);
		if( o != mProxy ) {
			PtArrow = Point3.Nil;
			return;
		} //fi
		if( em == EMouse.L_DG ) {
			// `Reload` runs when the drag finishes, so the cached positions are refreshed.
			new ClampDragger(mProxy, pd.PtWorld, Reload);                   // clamp movement
			return;
		} //fi
		PtArrow = Geo.P3(mPositions[mProxy.Id] + mClampWidth / 2, mClampYPos, mProxy.RamPosition + mClampZPos);
		mMarker = EMarker2D.Observer;
	} //ef

	public override void OnDraw() {
		if( !PtArrow.IsNil ) {
			Lux.Layer = ELayer.Axes;
			CoordSystem cs = new(PtArrow, Vector3.XAxis, Vector3.ZAxis);
			Lux.DrawMarker(mMarker, cs, 10 / Lux.UIScene.PixelsPerMM);
			Lux.Layer = ELayer.Model;
		} //fi
	} //ef

	// Commands:
	void EditMounts() {
		if( mSetup.Mounts.Count > 0 )
			BHub.Selection = mSetup.Mounts[0];
	} //ef

	void Remove() {
		if( mPositions.Length == 1 )
			return;
		int pi = mProxy.Id;
		// `mPositions` still holds the old array here; if the last clamp was removed, the previous
		// one is selected, e.g. removing id 2 of 3 selects id 1.
		mSetup.ClampPos = mPositions.RemoveAt(pi);
		if( pi == mPositions.Length - 1 )
			pi--;
		BHub.Selection = mSetup.ClampProxies[pi];
	} //ef

	void Reset() {
		// Restores the machine default positions and clears the selection.
		mSetup.ClampPos = mMachine.DefaultClampPos.Select(a => (float)a).ToArray();
		BHub.ClearSelection();
	} //ef

	void Reload() {
		mPositions = mProxy.Setup.ClampPos;
		mTotalClampCnt = mClampDef.Count;
		Refresh();
	} //ef

	void Add() {
		if( mSetup.ClampPos.Length == mTotalClampCnt )
			return;
		(int i, float x) = NextPos();
		//
		List<float> poses = mSetup.ClampPos.ToList();
		// With no free gap, a clamp is put at the minimum position and later clamps are pushed
		// right to keep a width apart: width 100 and [50,300] give [0,50,300], then [0,100,300].
		if( i == -1 ) {
			i = 0;
			poses.Insert(0, (float)mMachine.ClampMinPos);
			for( int j = 1; j < poses.Count; j++ ) {
				if( poses[j] - poses[j - 1] < mClampWidth )
					poses[j] = poses[j - 1] + (float)mClampWidth;
			} //rof
		} else
			poses.Insert(i, x);
		mSetup.ClampPos = poses.ToArray();
		BHub.Selection = mSetup.ClampProxies[i];
	} //ef

	void Shift(int delta) {
		// Wraps around: id 0, delta -1, 3 clamps gives (0-1+3)%3 = 2.
		BHub.Selection = mSetup.ClampProxies[(mProxy.Id + delta + mSetup.ClampCount) % mSetup.ClampCount];
		Refresh();
	} //ef

	(int, float) NextPos() {
		// First tries to leave extra room of pitch minus minimum pitch, then falls back to tight
		// spacing.
		double maxdiff = mClampDef.Pitch - mClampDef.MinPitch;
		(int i, float x) = NextPossiblePos(maxdiff);
		if( i != -1 )
			return (i, x);
		return NextPossiblePos(0);
	} //ef

	(int, float) NextPossiblePos(double offset) {
		if( mSetup.ClampCount == mTotalClampCnt )
			return (-1, 0);
		int n = mSetup.ClampCount;
		int i = mProxy.Id;
		// Walks from this clamp over up to total-1 gaps: room after the last clamp up to the max
		// position, room before the first from the min position, or a gap wider than two widths
		// plus offset. E.g. width 100, offset 0, [0,500] from id 0 gives (1,100).
		for( int k = 1; k < mTotalClampCnt; k++ ) {               // find disconnected spot with enough space
			if( i == n - 1 && mSetup.ClampPos[i] + mClampWidth + offset <= mMachine.ClampMaxPos )
				return (i + 1, (float)(mSetup.ClampPos[i] + mClampWidth + offset));
			int j = (i + 1) % n;
			if( j == 0 && mSetup.ClampPos[0] >= mClampWidth + offset + mMachine.ClampMinPos )
				return (0, (float)mMachine.ClampMinPos);
			if( mSetup.ClampPos[j] - mSetup.ClampPos[i] > 2 * mClampWidth + offset )
				return (i + 1, (float)(mSetup.ClampPos[i] + mClampWidth + offset));
			i = j;
		} //rof
		return (-1, 0);
	} //ef

	// Props:
	public double Offset {
		// The getter also refreshes the cached `mOffset`.
		get => mOffset = mSetup.ClampPos[mProxy.Id] - mClampDefPos;
		set {
			mOffset = value;
			mProxy.Move(mClampDefPos, mOffset);
		} //set
	} //p

	Point3 PtArrow {
		get => mptArrow;
		set {
			if( mptArrow.IsNil && value.IsNil )
				return;
			if( mptArrow.EQ(value) )
				return;
			mptArrow = value;
			Redraw();
		} //set
	} //p
} //class ClampProxyGlob
#endregion

#region Dragger
[DragOp]
class ClampDragger : DragInPlane {
	readonly ClampProxy mProxy;
	readonly BendSetup mSetup;
	readonly Action mFinished;
	readonly double mOldPos;

	public ClampDragger(ClampProxy proxy, Point3 pt, Action finished)
			: base(new PlaneDef(pt, pt + Vector3.XAxis, pt + Vector3.ZAxis)) {
		mProxy = proxy;
		mFinished = finished;
		mSetup = proxy.Setup;
		mOldPos = mSetup.ClampPos[mProxy.Id];
	} //c'tor

	protected override void Action(DragOperation.EAct act) {
		if( act == DragOperation.EAct.Move ) {
			// Moving relative to the start position keeps repeated Move events from adding up.
			mProxy.Move(mOldPos, Pt.X - Anchor.X);
			return;
		} //fi
		if( act == DragOperation.EAct.Finish ) {
			mFinished();
			Undo.Mark("XLBend.5.Clamp".XL());
		} //fi
	} //ef
} //class ClampDragger
#endregion
