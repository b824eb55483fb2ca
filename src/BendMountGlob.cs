/*
 * Shows and edits one bend tool mount on screen: hover tips, a property panel, tool actions, mouse
 * hover and drag, and overlay drawing. The panel has two modes chosen by mMountVM.Segment: -1
 * edits the whole mount, while any other value is the index of the piece shown in the segment
 * editor. Every piece change goes through RefreshMount, which refreshes the mount, sets the
 * selected segment and copies the mount's length back into mLength. The Ear and Length setters,
 * and the Sensor setter when it clears the pair, call Recompose, which builds a new mount of the
 * rounded length and copies its pieces in. The Sensors getter refills mPairs, and the Sensor
 * getter and setter index into that list, so Sensors must run before Sensor is read or set.
 */
using Flux;

namespace Flux {

	[Glob(Draw = true, RedrawOnZoom = true, Mouse = EMouse.Hover | EMouse.Drag)]
	public class BendMountGlob: Glob {
		/// <summary>
		/// Index of the chosen Gaps entry. 0 is a plain split with a free gap; 1, 2 and 3 add a
		/// left end piece, a right end piece or both, which is how DoSplit reads it.
		/// </summary>
		int mnGap = 0;
		/// <summary>
		/// Ear bitmask: 1 is the left ear, 2 the right ear and 4 no ears. -1 means the value is not
		/// yet read from the mount; the Ear getter fills it on first use.
		/// </summary>
		int mnEar = -1;
		int mSensorCount = 1;
		/// <summary>
		/// When false, Sensors offers only the filtered pairs plus one extra trailing entry, and
		/// choosing that entry sets this to true.
		/// </summary>
		bool mAllSensorPairs = false;
		/// <summary>
		/// Cached choice list for PieceTypes. Setting it to null makes the next read rebuild it
		/// from the current inventory and segment.
		/// </summary>
		List<GChoiceItem>    mPieces;
		/// <summary>
		/// Filled by the Sensors getter. Index 0 holds null, meaning no sensor, so choice indices
		/// line up with the labels Sensors returns.
		/// </summary>
		List<BSensorPair>    mPairs = [];
		/// <summary>
		/// Requested length, which can differ from the composed mount's length until RefreshMount
		/// copies mMount.Length back into it.
		/// </summary>
		double mLength;
		GExpander            mSplit;
		/// <summary>
		/// The split preview keeps before + gap + after equal to mLength; the setters below
		/// recompute whichever side was not edited.
		/// </summary>
		double               mSplitBefore = 25;
		double               mSplitGap    = 10;
		double               mSplitAfter  = 25;

		/// <summary>
		/// Edge picked while hovering: -1 is the left end, 1 the right end and 0 the body. The next
		/// drag reads it to choose between stretching and moving.
		/// </summary>
		int mnDragEdge = 0;
		/// <summary>
		/// Cache for ValidMountRange. Empty forces a recompute, and GetSegmentUI resets it each
		/// time the segment editor is built.
		/// </summary>
		DRange mValidMountRange = DRange.Empty;

		readonly BendMount    mMount;
		readonly BendMountVM  mMountVM;
		readonly BendSetup    mSetup;
		readonly BendTech     mTech;
		readonly BendTechVM   mTechVM;

		//
		// Ctor
		//
		BendMountGlob(BendMountVM bm): base(bm) {
			// Chained assignments fill mMountVM, mMount, mSetup and mTech from the one view model.
			mMount       = (BendMount)(mMountVM = bm).Obj;
			mTech        = (mSetup = mMount.Setup).Owner;
			// The tech view model is looked up only for its ram position, which places upper tools
			// when drawing and picking.
			mTechVM      = Lux.UIScene.GetAncestorVM<BendTechVM>(mMountVM);
			mLength      = mMount.Length;
			}

		public static Glob Make(BendMount mount) { 
			// Returns null when the mount has no BendMountVM, so no glob is made for it.
			if (Lux.FindVMByObj(mount) is BendMountVM bm) {
				int n = GetSegmentUnderMouse(mount);
				// Ctrl opens the segment editor directly on the piece under the mouse, except
				// during the pick done for a tooltip.
				if (UI.CtrlPressed && !Hub.PickingForTooltip)
					bm.Segment = n;
				return new BendMountGlob(bm); 
				}
			return null;
			}

		public override void GetTips(List<GElement> set) { 
			BendMachine machine = mTech.BMachine;
			var seg = mMount.Pieces.ToList();
			// Works on a copy of the piece list. When the mount is flipped, art codes 17 and 18
			// are exchanged in that copy, so only the tip text changes and the mount keeps its own
			// pieces.
			if (mMount.IsFlipped) {
				for (int i = 0; i < seg.Count; i++) {
					var k = seg[i].WZGArt;
					k = k switch{ 17 => 18, 18 => 17, _ => k};
					seg[i] = new BTool.Piece(seg[i].Length, k, seg[i].Finish);
					}
				}
			var sizeSeg = seg.JoinStrings("+");
			// The left and right ends come from the centre X. For example, MountPt.X 100 and
			// Length 200 give left 0 and right 200; the shown position adds NCXCenter.
			double left  = mMount.MountPt.X - mMount.Length / 2;
			double right = left + mMount.Length;

			Infos(EGTag.Length,         mMount.Length,
					EGTag.Position,       left + machine.NCXCenter,
					EGTag.Segments,       sizeSeg);
			if (mMount.Tool.CanFlip)
				Info(EGTag.Flipped,       mMount.IsFlipped);
			if (mMount.SensorPair != null)
				Info(EGTag.Sensor,        mMount.SensorPair.NiceName);

			// Neighbours are mounts of the same tool kind, sorted by X. A gap to the immediate
			// left or right neighbour is listed only when it is wider than 1.
			var adapters = mMount.Setup.Mounts
				.Where(a=>a.Tool.Kind == mMount.Tool.Kind)
				.OrderBy(a=>a.MountPt.X)
				.ToList();
			int idx = adapters.IndexOf(mMount);
			if (idx > 0) {
				var gap = left-adapters[idx-1].XSpan.Max;
				if (gap > 1)
					Info(EGTag.GapToLeft,   gap);
				}
			if (idx < adapters.Count-1) {
				var gap = adapters[idx+1].XSpan.Min - right;
				if (gap > 1)
					Info(EGTag.GapToRight,   gap);
				}

			//
			// Tool stack
			double height = 0;
			// Stack height is the largest tool height plus |Z| over this mount and its downstream
			// mounts. It is listed only when it differs from this tool's own height.
			foreach (BendMount mnt in mMount.Setup.GetDownstreamMounts(mMount).SConcat(mMount)) {
				var toolHeight = mnt.Tool.Height + Math.Abs(mnt.MountPt.Z);
				height = Math.Max(height, toolHeight);
				}
			if (!height.EQ(mMount.Tool.Height))
				Info(EGTag.TotalHeight,   height);
			Separator(EGTag.Tool);

			BTool tool = mMount.Tool;
			// For a double-V die that the current sim op uses, the tool tips describe the die that
			// op actually uses.
			if (tool is BDie && tool.IsDoubleVDie && mTech.SimOp.DieMounts.Contains(mMount))
				tool = mTech.SimOp.UsedDie;
			var g = new BendToolGlob(tool);
			// The tool glob writes its tips into this same set through TempSet, so tool and mount
			// tips appear in one list.
			g.GetTips(g.TempSet = set);
			Info("TopValency",        mMount.Tool.TopValency);
			Info("BottomValency",     mMount.Tool.BottomValency);
			if (!mMount.Tool.CanFlip)
				Info(EGTag.Flipped,       mMount.IsFlipped);
			Info("FullName",          mMount.Tool.Name);
			}

		//
		// Try to apply one glob's change to all - possible when strictly screen-local
		//
		public override bool OkToGang(IList<Glob> set, EGTag tag) {
			// In the segment editor, changes never apply to other globs.
			if (mMountVM.Segment != -1)
				return false;
			var list = set.OfType<BendMountGlob>().ToArray();
			// Length and Position apply to all globs only when every glob already has the same
			// value; any other tag always applies to all.
			return tag switch {
				EGTag.Length => list.All(a => a.Length.EQ(Length)),
				EGTag.Position => list.All(a => a.Position.EQ(Position)),
				_ => true
				};
			}

		//
		// UI for the segment editor
		//
		void GetSegmentUI() {
			Header(430);

			// Cleared so that PieceTypes rebuilds its list for the segment now shown.
			mPieces = null;
			Choices(EGTag.BToolSegment, "PieceType", "PieceTypes", false, false, 444);
			Text   (EGTag.StnLength, "Length", 0);
			if (mMount.Pieces.Count > 1) {
				// The last argument marks whether the segment already sits at the first or last
				// position, so the button cannot move past an end.
				Button(EGTag.BToolSegLeft,  ()=>ShiftSegment(-1), 445, mMountVM.Segment == 0);
				Button(EGTag.BToolSegRight, ()=>ShiftSegment(+1), 446, mMountVM.Segment == mMount.Pieces.Count - 1, true);
				}
			// Add
			var piece = mMount.Pieces[mMountVM.Segment];
			// Reset so ValidMountRange is computed again from the current segment's length.
			mValidMountRange = DRange.Empty;
			// Add is disabled when one more copy of this piece would make the mount longer than
			// the free range. For example, mount 400 plus piece 100 against a range 450 long gives
			// 500 > 450.
			bool e1 = mMount.Length + piece.Length > ValidMountRange.Length;
			Button(EGTag.BToolSegAdd,    AddSegment, 447, e1);
			// Remove
			bool e2 = mMount.Pieces.Count == 1;
			// On a hem block only the first or last piece may be removed; inner pieces keep their
			// Remove button disabled.
			if (mMount.Tool.IsHemBlock)
				e2 |= mMountVM.Segment > 0 && mMountVM.Segment < mMount.Pieces.Count - 1;
			Button(EGTag.BToolSegRemove, RemoveSegment, 448, e2, true);
			// Flipping one segment is offered only for punches or adapters that have several
			// pieces and can flip, and only for Std or Bar pieces.
			if (mMount.Pieces.Count > 1 && mMount.Tool is BPunch or BAdapter) {
				if (mMount.CanFlip) {
					var type = piece.Kind;
					if (type is BTool.EPiece.Std or BTool.EPiece.Bar)
						Button(EGTag.FlipSegment,  FlipSegment);
					}
				}

			CheckBox(EGTag.InventoryCheck, "InventoryCheck");
			
			Navigate(GNavigate.EDir.Up,    EGTag.EditFullMount, EditFullMount,        449);
			if (mMount.Pieces.Count > 1) {
				Navigate(GNavigate.EDir.Prev, EGTag.Prev, ()=>NextPiece(-1), 450);
				Navigate(GNavigate.EDir.Next, EGTag.Next, ()=> NextPiece(+1),451);
				}
			}

		//
		// UI
		//
		public override void GetUI(List<GElement> set) { 
			// A selected segment switches the whole panel to the segment editor.
			if (mMountVM.Segment != -1) {
				GetSegmentUI();
				return;
				}
			
			Header(mMount.Tool.ShortName);

			Button(EGTag.ChangeTool, ChangeTool);
			var gl = Number(EGTag.Length, "Length", 10, mSetup.BMachine.TableLength, 5, -1, 431);
			if (mMount.IsLengthLocked)
				gl.Disable(1194);
			Text(EGTag.ActualLength, nameof(ActualLength));

			// Allowed positions reach 500 past each table end in NC coordinates. The upper limit
			// drops by the mount length so the right end stays inside; for example, table 3000 at
			// centre 0 with a 400 mount gives -2000 to 1600.
			DRange drange = new(-mSetup.BMachine.TableLength / 2 - 500 + mSetup.BMachine.NCXCenter,
											mSetup.BMachine.TableLength / 2 + 500 + mSetup.BMachine.NCXCenter);
			Number(EGTag.Position, nameof(Position), drange.Min, drange.Max-mMount.Length, 1, -1, 432);
			if (mMount.Tool is BPunch) 
				Choices( EGTag.EarType, "Ear", "Ears");
			if (mMount.CanFlip)
				Button(EGTag.FlipBendTool, FlipTool, 433);
			if (mMount.Tool is BAdapter adapter) { 
				if (adapter.IsExtender || mMount.CanRemove)
					Button(EGTag.RemoveAdapter, ()=>mMount.Remove(), 434);
				}

			// Reading Sensors here also refills mPairs, so the Sensor read on the next line uses a
			// fresh list. The choice appears only when there is more than the null entry.
			if (mTech.BMachine.HasACBDisk && Sensors.Length > 1) { 
				// A current pair missing from the filtered list (index -1) turns on the full list
				// so the choice can show it.
				if (!mAllSensorPairs && mMount.SensorPair != null && Sensor == -1)
					mAllSensorPairs = true;
				Choices(EGTag.Sensor, "Sensor", "Sensors", true);
				var maxCount = mMount.MaxSensorCount;
				mSensorCount = mMount.SensorCount;
				// A stored sensor count of 0 is shown as the maximum count.
				if (mSensorCount == 0)
					mSensorCount = maxCount;				
				if (maxCount > 1)
					Number(EGTag.SensorCount, "SensorCount", 1, maxCount, 1, -1);
				}

			//
			// Inventory
			//
			CheckBox(EGTag.InventoryCheck, "InventoryCheck");
			Hyperlink(EGTag.Inventory, EditInventory, 1138);

			// The expander key includes the tool kind, so each kind keeps its own open or closed
			// state.
			using (new Expander(this, EGTag.Advanced, false, $"BendMountGlob{mMount.Tool.Kind}")) {
				if (mMount.PossibleAdapter != null)
					Button(EGTag.AddBAdapter, ()=>AddAdapter(), 435);
				set.Add(mSplit = new GExpander(EGTag.AddGap, Redraw) { ButtonLook = true, NoGang=true});
				if (mMount.Tool is BPunch)
					Choices(EGTag.GapType, "Gap", "Gaps", true);
				// The split defaults to two near-equal halves around a gap of 10. For example,
				// length 400 gives before (390/2) = 195 and after 400 - 195 - 10 = 195.
				mSplitBefore = ((mLength - 10) / 2).Round(5);
				mSplitAfter = Length - mSplitBefore-10;
				Number(EGTag.SplitBefore, "SplitBefore", 0, 3000, 5).UpdateOnType = true;
				Number(EGTag.SplitGap,    "SplitGap",    0, 1000, 5).UpdateOnType = true;
				Number(EGTag.SplitAfter,  "SplitAfter",  0, 3000, 5).UpdateOnType = true;
				// The closing element of the split expander runs DoSplit when confirmed.
				set.Add(new GEndExpander(EGTag.OkCancel, DoSplit, mSplit) { NoGang = true });

				var tool = TallerOrShorterTool;
				if (tool != null)
					Button(tool.Height > mMount.Tool.Height ? EGTag.EditHeightTaller : EGTag.EditHeightShorter, ChangeToolHeight, 436);
				if (mMount.Tool is BDie die) {
					var wn = WiderOrNarrowerDie;
					if (wn != null)
						Button(wn.VWidthTangent < die.VWidthTangent ? EGTag.EditWiderVDie : EGTag.EditNarrowerVDie, ChangeDieVWidth, 4880);

					var hem = mMount.PossibleHemBlock;
					if (hem != null)
						set.Add(new GButton(EGTag.AddHemBlock, AddHemBlock) { ToolTip = 951});

					if (mTech.BMachine.HasIAxis) { 
						var adaptMount = mSetup.GetAdapterMounts(mMount).FirstOrDefault(a => a.Tool.IsDVHolder);
						if (adaptMount is not null)
							Button(EGTag.DVShift, DVShift, 794);
						}
					if (mTech.BMachine.HasIAxis && die.IsDoubleVDie && die.Twin != null && mTech.SimOp.DieMounts.Contains(mMount))
						Button(EGTag.DoubleVShift, DoubleVShift, 4282);
					}
				if (mMount.Tool is not BAdapter)
					Button(EGTag.Remove, ()=>mMount.Remove(), 437).NoGang = true;
				}

			// Up goes to the first clamp proxy when clamps can be edited; otherwise it goes to the
			// setup.
			if (mTech.CanEditClamps)
				Navigate(GNavigate.EDir.Up, EGTag.EditClamp,      mSetup.ClampProxies.First(),2010);
			else
				Navigate(GNavigate.EDir.Up, EGTag.EditSetup,      mSetup,                     438);
			if (mSetup.Mounts.Count > 1) {
				Navigate(GNavigate.EDir.Prev, EGTag.Prev, ()=>NextMount(-1), 440);
				Navigate(GNavigate.EDir.Next, EGTag.Next, ()=>NextMount(+1), 441);
				}
			if (!mMount.IsLengthLocked)
				Navigate(GNavigate.EDir.Down, EGTag.EditMountSegments, EditSegments,439);
			Selection(EGTag.SelectStation, SelectStation,   442);
			// Selecting the same tool is offered only when more than one mount in the setup uses
			// this tool.
			if (mMount.Setup.Mounts.Count(m => m.Tool == mMount.Tool) > 1)
				Selection(EGTag.SelectSameTool, SelectSameTool,   443);
			
			Button("Tool Part...", EditToolDrawing);
			Button("Export SAT...", ExportSAT);
			}

		/// <summary>
		/// Inserts a copy of the current piece right after it. If the inventory holds no equal
		/// piece, the inventory piece closest in length is used instead, and a zero-length result
		/// aborts.
		/// </summary>
		void AddSegment() {
			int n						= mMountVM.Segment;
			var seg					= mMount.Pieces.ToList() ;
			var cur					= seg[n];
			var repl				= Inventory;
			if (!repl.Any(a=>a.EQ(cur)))
				cur = repl.MinByOrDefault(a=>Math.Abs(a.Length - cur.Length));
			if (cur.Length.IsZero())
				return;
			seg.Insert(n+1, cur);
			double x = mMount.MountPt.X;
			double halfLen = mMount.Length / 2;
			double halfAdd = cur.Length / 2;
			double adj = 0;
			// The mount grows by half the added length at each end, so the centre is shifted back
			// inside ValidMountRange. For example, x 1000, length 400 and an added 100 give hi
			// 1250; against a max of 1200, adj is -50.
			double hi = x + halfLen + halfAdd;
			double lo = x - halfLen - halfAdd;
			DRange range = ValidMountRange;
			if (!range.Contains(hi)) 
				adj -= hi - range.Max;
			if (!range.Contains(lo)) 
				adj += range.Min - lo;
			mMount.MountPt = mMount.MountPt.Move(adj,0,0);
			// Selects the new piece at n+1 so the editor follows the insertion.
			RefreshMount(mMount, seg, n+1);

			BA.Post(Refresh);
			mPieces = null;
			Refresh();
			}
		void ChangeDieVWidth() {
			ReplaceTool(WiderOrNarrowerDie);
			}
		void ChangeToolHeight() {
			ReplaceTool(TallerOrShorterTool);
			}

		void ReplaceTool(BTool tool) {
			if (tool is null)
				return;
			// Applies to all selected mounts together with their adapter mounts. Usable adapters
			// are passed in height order.
			var mounts	= mSetup.Mounts.Where(a=>a.IsSelected).ToArray();
			var ext		= mounts.SelectMany(a=>mSetup.GetAdapterMounts(a)).ToArray();
			var similarAdapters = mTech.Inventory.Tools.OfType<BAdapter>().Where(a=>mTech.BMachine.CanUse(a)).OrderBy(a=>a.Height).ToList();
			List<BendMount>				mounts2 = [];
			Dictionary<BendMount, Point3> added = [];
			mSetup.ReplaceTools(mounts, similarAdapters, mounts2, ext, added, tool);
			var mountSet = mSetup.Mounts.Where(a=>a.Tool.ShortName == tool.ShortName);
			// After a short delay, selects every mount whose tool now has the new tool's short
			// name.
			BA.After(100, ()=>BHub.Selection = mountSet);
			mTech.CodeDirty = true;
			}

		void ChangeTool() {
			Hub.RunDialog(EDlg.Tool, mMount.Setup.Owner.Owner);
			}

		void DoubleVShift() {
			int vNo = Math.Abs(mTech.SimOp.VNumber);
			// Only VNumber 1 or 2 (by absolute value) is changed, to vNo - 3: 1 becomes -2 and 2
			// becomes -1. Any other value stays, but the code is still marked dirty.
			if (vNo.Between(1, 2))
				mTech.SimOp.VNumber = vNo - 3;
			mTech.CodeDirty = true;
			}

		void DVShift() {
			var adapters   = mSetup.GetAdapterMounts(mMount);
			var dvHolder = adapters.FirstOrDefault(a=>a.Tool.IsDVHolder);
			if (dvHolder == null)
				return;
			BTool tool = dvHolder.Tool;
			// The DV holder itself stays put; every other adapter mount under this die, and the
			// die mount, switches between the holder's two Y slots.
			var selection = adapters.Except(dvHolder).Append(mMount);
			foreach (var mount in selection) {
				var pt  = mount.MountPt;
				double y   = Math.Abs(pt.Y);
				bool shift = false;
				// A mount already at the first slot (within 1) moves to the second and counts as
				// shifted; any other Y goes back to the first slot.
				if (y.EQ(tool.SplParams[0], 1)) {
					y = tool.SplParams[1];
					shift = true;
					}
				else {
					y = tool.SplParams[0];
					}
				//
				// Seems like a good time to adjust values...
				//
				if (mount.Tool is BDie) {
					// Ops that use this die record which slot it is now on.
					foreach (var op in mTech.Ops.Where(a=>a.DieMounts.Contains(mount)))
						op.IsOnDVSlot2 = shift;
					}
				// The sign of Y follows the holder's flip.
				mount.MountPt = Geo.P3(pt.X, y*(dvHolder.IsFlipped ? -1 : 1), pt.Z);
				}
			mTech.CodeDirty = true;
			}


		void DoSplit() {
			BendMount mount = mMount;
			bool blade = mount.Tool.TopValency.IsBlade() || mount.Tool.BottomValency.IsBlade();
			// With no end pieces, a split needs a gap wider than 2.
			if ((Gap == 0) && mSplitGap <= 2)
				return;
			bool gangUpNDown = false;
			if (blade) {
				// Blade tools ask whether to split the holder alone or punch and holder. Cancel
				// aborts, and for a blade tool the split acts on its locked mount when there is
				// one.
				var res = UI.PickOne(EGTag.BPunchHolder, EGTag.BPunchAndHolder, EGTag.Separator, EGTag.Cancel);
				if (res == EGTag.Cancel)
					return;
				gangUpNDown = res == EGTag.BPunchHolder;
				if (mount.Tool.IsBlade)
					mount = mount.LockedMount ?? mount;
				}
			double before = mSplitBefore;
			double after  = Length - before-mSplitGap;
			bool addLeft  = Gap is 1 or 3;
			bool addRight = Gap is 2 or 3;
			double leftLen = 0;
			double rightLen = 0;
			// End pieces come from the catalog. For example, Length 400, Gap 3, before 195 and
			// left and right pieces of 20 with a 5 insert give before 190 and after 170; adding
			// R20 and L20 makes 210 + 190 = 400.
			if (Gap > 0 && mount.Tool.Kind == BTool.EKind.Punch) {
				var codes = mount.Tool.GetCatalogPieces(mSetup.Owner.Inventory).ToList();
				var left  = codes.FirstOrDefault(a=>a.Kind == BTool.EPiece.L);
				var right = codes.FirstOrDefault(a=>a.Kind == BTool.EPiece.R);
				leftLen   = addLeft  ? left.Length  : 0;
				rightLen  = addRight ? right.Length : 0;
				before -= addRight ? right.InsertLength : 0;
				after = Length-(before+leftLen+rightLen);
				}
			// Either half at 20 or less cancels the split.
			if (before <= 20 || after <= 20)
				return;
			var earLeft  = mount.HasLeftEar  ? EMountFlags.EarLeft  : EMountFlags.IndexLeft;
			var earRight = mount.HasRightEar ? EMountFlags.EarRight : EMountFlags.IndexLeft;
			// Compose builds each half with the same tool at the requested length; if either
			// fails, nothing changes.
			var m1       = BendMount.Compose(mount.Tool, mSetup, mount, before, earLeft);
			var m2       = BendMount.Compose(mount.Tool, mSetup, mount, after,  earRight);
			if (m1 != null && m2 != null) {
				if (addRight) {
					var arr  = m1.Pieces.ToList(); 
					arr.Add(new BTool.Piece("R" + rightLen));
					m1.Pieces   = arr;
					}
				if (addLeft) {
					var arr  = m2.Pieces.ToList(); 
					arr.Insert(0, new BTool.Piece("L" + leftLen));
					m2.Pieces   = arr;
					}
				if (mount.IsFlipped)
					m1.IsFlipped = m2.IsFlipped = true;
				// The left half keeps the old left end and the right half keeps the old right end,
				// so the gap is whatever length lies between them.
				m1.MountPt = m1.MountPt.WithX(mount.MountPt.X - mount.Length / 2 + m1.Length / 2);   // Left most is assumed to be same point
				m2.MountPt = m2.MountPt.WithX(mount.MountPt.X + mount.Length / 2 - m2.Length / 2);
				mSetup.Mounts.Remove(mount);
				mSetup.Mounts.AddM(m1, m2);
				// Without ganging, a split blade also gets a counterpart of its locked mount at
				// the right half's X and the locked mount's Z, and both halves re-align their
				// locked mounts. With ganging, only the left half is adjusted.
				if (!gangUpNDown) {
					if (blade) {
						var lockedMount = m1.LockedMount;
						if (lockedMount != null) {
							var lm = BendMount.Compose(lockedMount.Tool, mSetup, mount, after,  earRight);
							if (lm != null) {
								lm.MountPt = m2.MountPt.WithX(mount.MountPt.X + mount.Length / 2 - m2.Length / 2).WithZ(lockedMount.MountPt.Z);
								mSetup.Mounts.Add(lm);
								}
							}
						}
					mSetup.AdjustLockedMount(m1);
					mSetup.AdjustLockedMount(m2);
					}
				else {
					mSetup.AdjustLockedMount(m1);
					mSetup.Mounts.Redraw();
					}
				mTech.CodeDirty = true;
				BHub.ClearSelection();
				}
			}

		private void ExportSAT() {
			List<Surface> surfaces = [];
			// Writes the mount's surfaces as a SAT file to a fixed path, then opens that file as a
			// part for editing.
			mMount.ExportSurfaces(surfaces);
			using (var fw = new StreamWriter("c:/etc/test.sat"))
				new SATWriter(surfaces).Write(fw);
			Hub.Edit(FX.LoadPart("c:/etc/test.sat"));
			}

		void FlipSegment() {
			int n						= mMountVM.Segment;
			var seg					= mMount.Pieces.ToList() ;
			var piece				= seg[n];
			// The toggled piece is written back into the list before RefreshMount applies it.
			piece.IsFlipped	= !piece.IsFlipped;
			// Tools that flip together flip the same index in the locked mount, so that mount
			// needs at least n+1 pieces.
			if (mMount.Tool.FlipTogether) {
				var lm				= mMount.LockedMount;
				if (lm != null) {
					var locked		= lm.Pieces.ToList();
					var lock1		= locked[n];
					lock1.IsFlipped = !lock1.IsFlipped;
					locked[n]      = lock1;
					RefreshMount(lm, locked, n);
					}
				}
			seg[n]         = piece;
			RefreshMount(mMount, seg, n);
			}
		void EditToolDrawing() {
			// Exports the tool profile to a temporary DXF, opens it as a drawing, then deletes the
			// file.
			string file	= $"{FX.DataDir}/temp.dxf";
			var exp		= new BToolDXFWriter(mMount.Tool);
			exp.Export(file);
			Hub.Edit(FX.LoadDrawing(file));
			BA.DeleteFile(file);
			}
		void AddHemBlock() {
			var bm = mMount.AddHemBlock();
			// Selects the new mount after a short delay.
			BA.After(100, ()=>BHub.Selection = bm);
			}
		public BendMount AddAdapter() { 
			var bm = mMount.AddAdapter();
			BA.After(100, ()=>BHub.Selection = bm);
			return bm;
			}
		void EditInventory() { 
			BHub.ClearSelection();
			Hub.Edit(Tuple.Create(mMount, EGTag.Inventory));
			}
		void SelectSameTool() { 
			BHub.Selection = mSetup.Mounts.Where(a=>a.Tool == mMount.Tool).Select(a=>a.VModel).ToList();
			}
		void SelectStation() { 
			var list = mSetup.StationGroups.FirstOrDefault(a=>a.Contains(mMount));
			if (list != null)
				BHub.Selection = list;
			}
		bool InventoryCheck { 
									// The check is on when the inventory is not infinite. Setting
									// it reruns the inventory check and refreshes every glob.
									get => !mTech.Settings.InfiniteBInventory;
									set {
										mTech.Settings.InfiniteBInventory = !value;
										mTech.RedoInventoryCheck();
										Glob.Refresh();
										}
										}
		double SensorCount {
									get => mSensorCount;
									set {
											// The value is rounded to a whole number and stored on
											// both the glob and the mount.
											mMount.SensorCount = mSensorCount = value.RoundN();
											}
									}
		public int Ear              { 
									get {
										// Derived once from the mount: left adds 1 and right adds
										// 2, so both give 3, and no ears gives 4 rather than 0.
										if (mnEar == -1) {
											mnEar = 0;
											if (mMount.HasLeftEar)
												mnEar += 1;
											if (mMount.HasRightEar)
												mnEar += 2;
											if (mnEar == 0)
												mnEar = 4;
											}
										return mnEar;
										} 
									// Any change rebuilds the mount with the new ear flags.
									set { mnEar = value; Recompose(); }
									}
		public int Gap				
									{ get => mnGap; 
										set { 
											mnGap = value; 
											// Choosing end pieces forces the gap to 0 and locks
											// its field; going back to 0 restores a gap of 10.
											SplitGap = mnGap > 0 ? 0 : 10; 
											DataToScreen(EGTag.SplitGap);
											Enable(EGTag.SplitGap, mnGap == 0);
											}
									}
		string[] Sensors {
									get {
										BPunch punch = mMount.Tool as BPunch;
										// Non-punch tools, and punches without sensor pairs, get
										// an empty list, so the sensor choice is hidden.
										if (punch == null)
											return [];
										if (punch.SensorPairs.IsBlank())
											return [];
										var pairs = mPairs;
										pairs.Clear();
										pairs.AddRange(mMount.GetPossibleSensorPairs(!mAllSensorPairs, mSensorCount));
										pairs.Insert(0, null);
                                        // Index 0 is the null entry. When filtered, one extra
                                        // label is appended with no matching pair, so its index
                                        // equals mPairs.Count.
                                        var list = pairs.Select(a => a?.NiceName??578.XL()).ToList();
										if (!mAllSensorPairs)
											list.Add(4292.XL());
										return list.ToArray();
										}
									}
		int Sensor					{ 
									// Gives -1 when the mount's pair is not in the current list
									// and 0 when it has no pair.
									get => mPairs?.IndexOf(mMount.SensorPair) ?? 0;
									set {
										// The extra trailing entry only widens the list to all
										// pairs and changes nothing on the mount.
										if (value >= mPairs.Count) {
											mAllSensorPairs = true;
											Glob.Refresh();
											return;
											}

                                        var pair = mPairs[value];
                                        if (pair != null) {
                                            // Re-fits the pieces for the new pair and also returns
                                            // new piece lists for other mounts, which are applied
                                            // when the fit succeeds.
                                            var res = mMount.Resensored(mSensorCount, out var resCuts, mPairs[value], mSensorCount == 1);
                                            if (res != null) {
                                                RefreshMount(mMount, res);
                                                mMount.SensorPair       = mPairs[value];
                                                foreach ((BendMount blMount, var blRes) in resCuts)
                                                    blMount.Pieces      = blRes;
                                                }
                                            else {
                                                // When fitting fails, the pair is cleared and a
                                                // warning naming the pair is shown.
                                                mMount.SensorPair       = null;             // Resensored calulates length...
                                                FX.Out(EOut.Warning, 4416, pair.NiceName);
                                            }
                                        } else  {
                                            // Clearing the sensor recomposes the mount at its
                                            // length. Block mounts that overlap it and hold B
                                            // pieces are then recomposed at the same rounded
                                            // length.
                                            mMount.SensorPair       = null;
                                            Recompose();                                    // Recompose calulates length...
                                            // Extend busbars if needed...
                                            var blocks = mMount.Setup.Mounts.Where(a => a.Tool.Kind == BTool.EKind.Block
                                                        && a.XSpan.Overlaps(mMount.XSpan)
                                                        && a.Pieces.Any(p=>p.Kind == BTool.EPiece.B))
                                                        .ToList();
                                            foreach (var blMount in blocks) {
                                                var res = BendMount.Compose(blMount.Tool, mSetup, blMount, (int)(Length+0.5),
                                                                                EMountFlags.IndexLeft
                                                                              | EMountFlags.Resize);
                                                if (res != null)
                                                    RefreshMount(blMount, res.Pieces);
                                                }
                                        }
                                    }
									}
		List<GChoiceItem> Ears {
									get {
										List<GChoiceItem> set = [];
										BPunch punch = mMount.Tool as BPunch;
										if (punch != null) {
											bool left  = punch.HasLeftEar;
											bool right = punch.HasRightEar;
											// Five choices whose indices match the Ear bitmask: 0
											// (no bits), 1 left, 2 right, 3 both and 4 none. The
											// first and last are always enabled; the others need
											// the punch's ears.
											var ears = new (int k, bool b)[5] { (452, true), (292, left), (293, right), (294, left & right), (453, true)};
											for (int i = 0; i < ears.Length; i++)
												set.Add(new GChoiceItem(ears[i].k.XL(), i , ears[i].b));
											}
										return set;
										}
									}
		List<GChoiceItem> Gaps {
									get {
										List<GChoiceItem> set = [];
										BTool tool = mMount.Tool;
										BPunch punch = tool as BPunch;
										double GetPieceLength(BTool.EPiece type) {
											// A piece type missing from the catalog counts as 100
											// long.
											var len = punch.CatalogSet.FirstOrDefault(l => l.Kind == type).Length;
											if (len.IsZero()) 
												return 100;
											else 
												return len;
											}
										if (punch != null) {
											bool left  = punch.HasLeftEar;
											bool right = punch.HasRightEar;
											double leftLen = 0;
											double rightLen = 0;
											if (left) {
												leftLen = GetPieceLength(BTool.EPiece.L);
												// An end piece is offered only if more than 40 of
												// the mount remains without it. For example, length
												// 130 with a fallback piece of 100 leaves 30, so it
												// is disabled.
												left    = (mMount.Length - leftLen) > 40;
												}
											if (right) {
												rightLen = GetPieceLength(BTool.EPiece.R);
												right    = (mMount.Length - rightLen) > 40;
												}
											bool both = left && right && (mMount.Length-(leftLen+rightLen)) > 40;	
											var ears = new (int k, bool b)[4] { (3023, true), (3024, left), (3025, right), (3026, both)};
											for (int i = 0; i < ears.Length; i++)
												set.Add(new GChoiceItem(ears[i].k.XL(), i , ears[i].b));
											}
										return set;
										}
									}
		double SplitBefore {
									get => mSplitBefore;
									set {
										if (value.EQ(mSplitBefore))
											return;
										mSplitBefore = value;
										// Keeps before + gap + after equal to mLength; for
										// example, 400 with before 150 and gap 10 gives after 240.
										mSplitAfter  = mLength-mSplitBefore-mSplitGap;
										DataToScreen(EGTag.SplitAfter);
										Redraw();
										}
									}
		double SplitGap {
									get => mSplitGap;
									set {
										if (value.EQ(mSplitGap))
											return;
										mSplitGap = value;
										mSplitAfter  = mLength-mSplitBefore-mSplitGap;
										DataToScreen(EGTag.SplitAfter);
										Redraw();
										}
									}					
		double SplitAfter {
									get => mSplitAfter;
									set {
										if (value.EQ(mSplitAfter))
											return;
										mSplitAfter = value;
										// Editing the right side sets the left side from the same
										// sum.
										mSplitBefore  = mLength-mSplitAfter-mSplitGap;
										DataToScreen(EGTag.SplitBefore);
										Redraw();
										}
									}
		List<GChoiceItem> PieceTypes {
									get {
										// Built on demand. It takes the inventory pieces, but only
										// when the tech inventory has an entry for this tool, plus
										// the current piece so it can always be chosen.
										if (mPieces == null) {
											mPieces = [];
											var inv = new List<BTool.Piece>();
											var pcs = mTech.Inventory[mMount.Tool];
											if (pcs != null)
												inv.AddRange(Inventory);
											inv.Add(mMount.Pieces[mMountVM.Segment]);
											// Pieces count as the same when length to one decimal,
											// art, finish and custom counter all match.
											var bits = inv.Sorted().DistinctBy(a=>$"{a.Length.ToS(1)}/{a.WZGArt}/{a.Finish}/{a.mCustomCounter}").ToList();
											foreach (var seg in bits) {
												string th = 4529.XL()+"|"+seg.Length.ToS(1);
												var l = mMount.Tool.CatalogSet.FirstOrDefault(a=>seg.EQ(a));
												// The catalog order number is added only when a
												// matching catalog entry has this length.
												if (l.Length.EQ(seg.Length))
													th += "\n"+1108.XL()+"|"+l.OrderNo;
												if (seg.Finish != BTool.EFinish.None)
													th += "\n"+4530.XL()+"|"+seg.Finish.XL();
												mPieces.Add(new GChoiceItem(seg.ToString(), seg, true, Markdown.Render(th, double.NaN, Theme.EFont.Small)));
												}
											}
										return mPieces;
										}
									}
		List<BTool.Piece> Inventory {
									get {
										List<BTool.Piece> lb = [];
										// With no inventory entry for the tool, the mount's own
										// pieces are used.
										var toolInv = mTech.Inventory[mMount.Tool] ?? mMount.Pieces.ToArray();
										// Infinite mode lists each catalog piece Max(1, Qty)
										// times, then any inventory piece not yet equal to one of
										// them.
										if (mTech.Settings.InfiniteBInventory) {
											var codes = mMount.Tool.CatalogSet;
											foreach (var item in codes) {
												var p = new BTool.Piece(item.Length, item.WZGArt, item.Finish);
												for (int i = 0; i < Math.Max(1, item.Qty); i++)
													lb.Add(p);
												}
											foreach (var pce in toolInv) {
												if (!lb.Any(a=>a.EQ(pce)))
													lb.Add(pce);
												}
											}
										else {
											// Finite mode removes one matching instance for each
											// piece already used by any mount of this tool, this
											// mount included. For example, [A, A, B] with A in use
											// leaves [A, B].
											lb.AddRange(toolInv);
											var full = mSetup.Mounts.Where(a => a.Tool == mMount.Tool).SelectMany(a => a.Pieces).ToList();
											foreach (var pce in full) {
												var n = lb.FindIndex(a=>a.EQ(pce));
												if (n != -1)
													lb.RemoveAt(n);
												}
											}
										return lb;
										}
										}
		BTool.Piece PieceType       { 
									get {
										var seg = mMount.Pieces[mMountVM.Segment];
										// Returns the equal piece from the cached choices, so the
										// choice control finds the same item; otherwise it returns
										// the raw segment.
										int n = PieceTypes.IndexOf(a=>seg.EQ((BTool.Piece)a.Value));
										if (n != -1)
											return (BTool.Piece)PieceTypes[n].Value;
										return seg;
										}
									set {
										// Zero-length pieces are ignored.
										if (value.Length.EQ(0))
											return;
										var seg	= mMount.Pieces.ToList();
										int idx = mMountVM.Segment;
										seg[idx]	= value;
										mMount.Pieces = seg;
										mSetup.AdjustLockedMount(mMount);
										mTech.CodeDirty = true;
										RefreshMount(mMount, seg, idx);
										mPieces = null;
										Refresh();
										}
									}
		double Position				{
									// Position is the mount's left end in NC coordinates, not its
									// centre.
									get => mMount.MountPt.X-mMount.Length/2+mSetup.BMachine.NCXCenter;
									set {
										var pt		= mMount.MountPt;
										DRange drange = new(-mSetup.BMachine.TableLength / 2 - 500 + mSetup.BMachine.NCXCenter,
																		mSetup.BMachine.TableLength / 2 + 500 + mSetup.BMachine.NCXCenter - mMount.Length);
										// Clamped into the same range GetUI shows, then turned
										// back into a centre in setup coordinates.
										pt.X		=	value.Clamp(drange.Min, drange.Max) + mMount.Length/2 - mSetup.BMachine.NCXCenter;
										double dx	= pt.X - mMount.MountPt.X;
										mMount.MountPt	= pt;
										mSetup.AdjustLockedMount(mMount);
										DataToScreen(EGTag.Position);
										// Only when GangSecond is false are the ops whose mounts
										// are all selected moved by the same dx.
										if (!GangSecond) {
											var pieces = mMount.Setup.Mounts.Where(a=>a.IsSelected).ToHashSet();
											var ops = mTech.Ops.Where(op=>op.AllMounts.ToHashSet().IsSubsetOf(pieces)).ToList();
											ops.ForEach(a=>a.SetMappingX(a.MappingPt.X + dx));
											}
										mTech.CodeDirty = true;
										}
									}
		public double Length { 
									// Reads are rounded to two decimals; writes recompose the
									// mount and refresh every glob.
									get => mLength.Round(2); 
									set {
										mLength = value; 
										Recompose();
										Glob.Refresh();
										}
									}
		/// <summary>
		/// Read-only display of the composed length; the empty setter lets it bind as a text field.
		/// </summary>
		double ActualLength			{ get => mMount.Length; set { } }
		
		public DRange ValidMountRange {
									get {
										// Starts from the whole X line and removes the block zones
										// the setup reports for this mount. It keeps the free
										// piece that overlaps the mount, then limits it to half
										// the table plus half the current piece. Mounts[Segment]
										// needs a valid segment index, so this is used only in the
										// segment editor.
										if (mValidMountRange.IsEmpty) {
											DRange lrange;
											List<DRange> valid = [new DRange(double.NegativeInfinity, double.PositiveInfinity)];
											mSetup.GetBlockZones([mMount]).ForEach(a=>DRange.Subtract(valid, a));
											lrange = valid.FirstOrDefault(a=>a.Overlaps(mMount.XSpan));
											float max = (float)(mMount.Setup.BMachine.TableLength/2 + mMount.Pieces[mMountVM.Segment].Length / 2);
											if (lrange.Min < -max)
												lrange.Min = -max;
											if (lrange.Max > max)
												lrange.Max = max;
											mValidMountRange = lrange;
											} 
										return mValidMountRange;
										}
									}
		void RemoveSegment() {
			int n		= mMountVM.Segment;
			var seg		= mMount.Pieces.ToList();
			// A hem block keeps its far end fixed. For example, removing the first piece of 100
			// moves the centre 50 to the right, so the right end stays put; any other piece keeps
			// the left end.
			if (mMount.Tool.IsHemBlock) {
				//
				// Push remaining parts towards stop...
				//
				var len = seg[n].Length;
				mMount.MountPt = mMount.MountPt.Move(len/2*(n == 0 ? 1 : -1), 0, 0);
				}
			seg.RemoveAt(n);
			// Removing the last piece selects the one before it.
			if (n >= seg.Count)
				n--;
			RefreshMount(mMount, seg, n);
			BA.Post(Refresh);
			mPieces = null;
			Refresh();
			}
		void NextMount(int n) {
			var lb = mSetup.Mounts;
			// Wraps around both ends; for example, index 0 with n = -1 among 5 mounts gives (0 + 5
			// - 1) % 5 = 4.
			int i = (lb.IndexOf(mMount) + lb.Count + n) % lb.Count;
			BHub.Selection = Lux.FindVMByObj(lb[i]);
			}
		void NextPiece(int delta) {
			int n = mMount.Pieces.Count;
			int i = mMountVM.Segment;
			// Passes no pieces and only moves the selection, wrapping like NextMount.
			RefreshMount(mMount, null, (i+n+delta)%n);
			mPieces = null;
			Refresh();
			}
		void ShiftSegment(int delta) {
			int n = mMountVM.Segment;
			var seg = mMount.Pieces.ToList();
			// Only a successful move refreshes, and the selection follows the moved piece.
			if (seg.ShiftItem(n, delta)) {
				RefreshMount(mMount, seg, n+delta);
				BA.Post(Refresh);
				}
			}
		 void EditSegments() {
			// Opens the editor on the first Bar piece, or on piece 0 if there is none.
			mMountVM.Segment = Math.Max(mMount.Pieces.FindIndex(a=>a.Kind == BTool.EPiece.Bar), 0);
			Refresh();
			}
		void EditFullMount() {
			mMountVM.Segment = -1;
			Refresh();
			}
		//
		// Rendering
		//
		Point3 mptArrow	= Point3.Nil;
		Point3 PtArrow { 
									get => mptArrow;
									set {
										// Redraws only when the point actually changes.
										if (mptArrow.IsNil && value.IsNil)
											return;
										if (mptArrow.EQ(value))
											return;
										mptArrow = value;
										Redraw();
										}
									}
		EMarker2D mMarker = EMarker2D.Diamond;

		//
		// Recomposition
		//
		void Recompose() {
			// The sensor index is read before composing, because the new pieces replace the old
			// ones.
			int n = Sensor;
			EMountFlags ef = 0;
			// Ear 4 sets no ear flags. Otherwise each side gets its ear flag or its cut flag, so
			// choice 0 cuts both sides.
			if (Ear != 4) {
				if ((Ear & 1) != 0)
					ef |= EMountFlags.EarLeft;
				else
					ef |= EMountFlags.EarLeftCut;
				if ((Ear & 2) != 0)
					ef |= EMountFlags.EarRight;
				else
					ef |= EMountFlags.EarRightCut;
				}
			ef |= EMountFlags.IndexLeft | EMountFlags.Resize;
			// Length is rounded to a whole number, so 412.6 composes as 413.
			var mount = BendMount.Compose(mMount.Tool, mSetup, mMount, (int)(Length+0.5), ef);
			if (mount != null) {
				RefreshMount(mMount, mount.Pieces);
				// A real sensor pair (index > 0) is fitted again on the new pieces.
				if (n > 0)
					Sensor = n;
				mSetup.AdjustLockedMount(mMount);
				}
			}
		//
		// It's easier to set mount.Pieces then refresh and actualize the segments...
		//
		void RefreshMount(BendMount mount, List<BTool.Piece> pieces, int sel = -1) { 
			mount.Refresh(pieces);
			// Segment and mLength are always taken from this glob's mount, even when a locked or
			// block mount was the one refreshed.
			mMountVM.Segment = sel;
			mLength	= mMount.Length;
			DataToScreen(EGTag.ActualLength);
			}

		public override void OnMouseOverGElem(GElement elem) {
			switch (elem.Tag) {
				// Hovering a segment button puts a marker at the current segment's middle; for Add
				// it goes to the segment's right end, where the new piece will go.
				case EGTag.BToolSegLeft or EGTag.BToolSegRight or EGTag.BToolSegRemove or EGTag.BToolSegAdd	: {
					DRange r = mMountVM.GetSegBounds(mMountVM.Segment);
					var pt = GetArrowPoint();
					pt.X+= r.Mid;
					switch (elem.Tag) {
						case EGTag.BToolSegLeft:
							mMarker = EMarker2D.AlignLeft;
							break;
						case EGTag.BToolSegRight:
							mMarker = EMarker2D.AlignRight;
							break;
						case EGTag.BToolSegRemove:
							mMarker = EMarker2D.AlignCenter;
							break;
						case EGTag.BToolSegAdd:
							mMarker = EMarker2D.Add;
							pt.X += r.Length/2; 
							break;
						}
					PtArrow = pt;
					Redraw();
					return;
					}
				}
			PtArrow = Point3.Nil;
			}
		public override void OnMouseOverVM(EMouse em) {
			// Picking is skipped while a drag runs, so this acts only on hover and at the start of
			// a drag on this mount.
			PickData res = GLMouse.IsDragging ? null : Lux.Pick();
			if (res == null || res.VModel != mMountVM) {
				PtArrow = Point3.Nil;
				return;
				}
			var pt = res.PtWorld;

			if (em == EMouse.Drag) {
				if (mMountVM.Segment == -1) {
					var mounts = mSetup.Mounts.Where(a => a.IsSelected);
					if (mounts.Any()) {
						// Edge 0 moves all selected mounts.
						if (mnDragEdge == 0) {	
							// Window tool - drag down - drags top along...
							var mountsAlso = mounts.Where(a => a.IsBladeWindowTool)
														.SelectMany(a => a.LockedMounts)
														.Where(a => !mounts.Contains(a))
														.ToArray();
							// Locked mounts of selected blade window tools that are not themselves
							// selected are moved along with them.
							new BendMountDragger(mounts.Concat(mountsAlso).ToArray(), pt, Refresh);
							}
						else if (mounts.All(a => !a.IsLengthLocked)) {
							// Stretching needs every selected mount to be unlocked in length, and
							// it syncs mLength when done.
							new BendMountStretcher(mounts.ToArray(), pt, mnDragEdge, ()=> { 
								mLength = mMount.Length;
								Refresh();
								});
							}
						GLMouse.Handled = true;
						}
					PtArrow = Point3.Nil;
					}
				else {
					// In the segment editor, a drag only selects the piece under the mouse.
					int n = GetSegmentUnderMouse(mMount);
					RefreshMount(mMount, null, n);
					BA.Post(Refresh);
					}
				return;
				}
			pt = GetArrowPoint();
			double x = res.PtWorld.X - mMount.MountPt.X;
			if (mMountVM.Segment == -1) {
				mnDragEdge = 0;
				double w = mMount.Length/2;
				if (!mMount.IsLengthLocked) {
					// The outer quarter of the length at each end counts as an edge. For example,
					// length 400 gives w 200, so x < -100 is the left edge.
					if (x < -w/2) 
						mnDragEdge = -1;
					else if (x > w/2)
						mnDragEdge = 1;
					}
				pt.X += w*mnDragEdge;
				mMarker = mnDragEdge switch { -1 => EMarker2D.AlignLeft, 1 => EMarker2D.AlignRight, _ => EMarker2D.Diamond };
				PtArrow = pt;
				return;
				}
			}
		Point3 GetArrowPoint() {
			var pt				= mMount.MountPt;
			var poly			= new Bound2(mMount.Tool.Shape);
			double x = pt.X;
			// The marker sits at the profile's outer edge, mirrored when flipped, and a third of
			// the tool height in from the mount point; upper tools also add the ram position.
			double y        = mMount.IsFlipped ? -poly.XMax : poly.XMin;
			double off      = mMount.Tool.Height/3;
			double z;
			if (mMount.IsUpper) 
				z	= mTechVM.RamPosition+pt.Z-off;
			else 	
				z	= pt.Z+off;
			return Geo.P3(x,y,z);
			}
		static int GetSegmentUnderMouse(BendMount mount) {
			var res = Lux.Pick();
			if (res == null)
				return 0;
			var pt = res.PtWorld;
			double x = pt.X;
			// Walks the pieces from the left end. For example, left 0 with pieces of 100 and 200
			// and x 150 gives index 1; no pick or a miss gives 0.
			double z = mount.MountPt.X-mount.Length/2;
			for (int i = 0; i < mount.Pieces.Count; i++) {
				double s = z + mount.Pieces[i].Length;
				if (x >= z && x <= s)
					return i;
				z = s;
				}
			return 0;
			}
		BDie WiderOrNarrowerDie {
									get {
										// Only plain, non-coining dies are considered, with every
										// selected mount on this same tool and at least one bend
										// or hem prebend op using it.
										if (mMount.Tool is not BDie die || mMount.Tool.SplFlavor != BTool.ESplFlavor.None)
											return null;
										if (die.IsCoining)
											return null;
										var selection = mSetup.Mounts.Where(a=>a.IsSelected).ToList();
										if (selection.Any(a=>a.Tool != mMount.Tool))
											return null;
										
										var ops = mTech.Ops.Where(a => (a.Kind == EBendKind.Bend || a.IsHemPrebend) && a.DieMounts.Contains(mMount)).ToList();
										if (ops.Count == 0)
											return null;
										
										//
										// This logic is convoluted because we need to process a list of mounts
                                        // as vee width can push you beyond already-running ops
                                        // 
                                        bool narrower;
										// A too-narrow flange asks for a narrower V; an overload
										// asks for a wider one. With neither error, nothing is
										// offered.
										if (ops.Any(a=>a.ErrFlangeTooNarrow))
											narrower = true;
										else if (ops.Any(a=>a.ErrPunchOverload || a.ErrDieOverload || a.ErrMCOverload))
											narrower = false;
										else {
											return null;
											}
										var valid = mTech.Inventory.Tools
											.OfType<BDie>()
											.Where(a => SameDie(die, a))
											.OrderBy(a => a.VWidthTangent)
											.ToList();
										// Candidates are sorted by V width, so Last gives the
										// closest narrower die and First the closest wider one.
										return narrower ? valid.LastOrDefault() : valid.FirstOrDefault();

										bool SameDie(BDie a, BDie b) { 
											// A match needs height within 1, angle within 5,
											// radius within 1, the same bottom valency, a name
											// passing both filters and a V width more than 0.5
											// past the current one.
											return a.Height.EQ(b.Height, 1) && a.Angle.EQ(b.Angle, 5) && a.Radius.EQ(b.Radius, 1) && a.BottomValency == b.BottomValency
												&& !b.Name.StartsWithIC("EV-F")
												&& !b.Name.ContainsIC("/S ")
                                                && (narrower ? b.VWidthTangent < a.VWidthTangent-0.5 : 
															      b.VWidthTangent > a.VWidthTangent+0.5 );
											}
										}
									}
		BTool TallerOrShorterTool {
									get {
										if (mMount.Tool.SplFlavor != BTool.ESplFlavor.None)
											return null;
										
										var selection = mSetup.Mounts.Where(a=>a.IsSelected).ToList();
										var sameKind = mSetup.Mounts.Where(a=>a.Tool.Kind == mMount.Tool.Kind && a.Tool.SplFlavor != BTool.ESplFlavor.HemBlock).ToList();
										// The selection must be exactly all mounts of this kind
										// except hem blocks, and they must all use this tool.
										if (!selection.EQ(sameKind) || sameKind.Any(a=>a.Tool != mMount.Tool))
											return null;
                                        //
                                        // Maximum height computed as difference between tool height and 
                                        // airgap-minimum airgap. `mMount.Airgap` will be more negative with
                                        // an augmented tool so the maximum height will be lower
                                        //
                                        var maxHeight = mMount.Tool.Height + mMount.Airgap - mSetup.MinAirGap;
										// maxHeight example: tool height 100, airgap 20 and
										// minimum airgap 5 give 115, so only candidates under 115
										// remain.
										BTool tool				= mMount.Tool;
										List<BTool> valid		= [];
										if (tool is BDie die) {
											valid				= mTech.Inventory.Tools.OfType<BDie>()
																   .Where(a=>a.Equivalent(die, false) 
																   && !a.Height.EQ(die.Height, 10)
                                                                   && a.Height < maxHeight)
																   .Cast<BTool>()
																   .ToList();
											}
										if (tool is BPunch punch) {
											var potential = mTech.Ops.Where(a=>a.IsHem).Any(a=>a.PunchMounts.Contains(mMount));
											valid			= mTech.Inventory.Tools.OfType<BPunch>()
																	.Where(a=>a.CanReplace(punch, potential) 
																		&& !a.Height.EQ(punch.Height, 10)
                                                                        && a.Height < maxHeight)
																	.Cast<BTool>()
																	.ToList();
											}
										// When any taller candidate exists, shorter ones are
										// dropped, so the lowest taller tool is offered; otherwise
										// the shortest of the shorter ones is offered.
										if (valid.Any(a=>a.Height > tool.Height))
											valid.RemoveIf(a=>a.Height < tool.Height);
										var holders	= mTech.Inventory.Tools.OfType<BAdapter>().Where(a=>a.IsUpper == mMount.IsUpper && mTech.BMachine.CanUse(a)).OrderBy(a=>a.Height).ToList();
										// Candidates that no adapter of the same side can carry
										// are removed.
										valid.RemoveIf(a=>mSetup.GetAdaptCode(holders, tool, a) == BendSetup.EAdapt.Unable);
										return valid.MinByOrDefault(a=>a.Height);
										}
									}
		//
		// Rendering
		//
		protected override void OnObjPropChanged(object obj, EProp prop) {
			// A change in selection hides the hover marker.
			if (prop == EProp.Selected)
				PtArrow = Point3.Nil;
			}
		public void FlipTool() {
			mMount.DoFlip();
			mTech.CodeDirty = true;
			}
		public override void OnDraw() {
			if (!PtArrow.IsNil)
				{
				Lux.Layer = ELayer.Overlay;
				var cs = new CoordSystem(PtArrow, Vector3.XAxis, mMount.IsUpper ? Vector3.ZAxis : -Vector3.ZAxis);
				// The marker is 10 pixels in size at any zoom.
				Lux.DrawMarker(mMarker, cs, 10 / Lux.UIScene.PixelsPerMM, false);
				Lux.Layer = ELayer.Normal;
				}

			if (mSplit is { IsExpanded: true }) { 
				// The tool profile is turned into the mount's plane, moved to the mount point
				// (plus the ram position for upper tools) and drawn at the two cut lines. For
				// example, length 400, before 195 and gap 10 give lines at -5 and +5 from the
				// centre.
				var mat = Matrix3.Rotation(EAxis.Y, mMount.IsFlipped ? -Math.PI/2 : Math.PI/2);
				mat *= Matrix3.Rotation(EAxis.X, Math.PI/2);
				var pt = (Vector3)mMount.MountPt;
				if (mMount.IsUpper)
					pt.Z += mTechVM.RamPosition;
				mat *= Matrix3.Translation(pt);
				List<List<Point3f>> pts = [];
				foreach (var pl in mMount.Tool.Shape) {
					List<Point3f> pts2 = [.. pl.Discretize(BTool.TessErr).Select(a => (Point3f)(a * mat))];
					pts.Add(pts2);
					}
				Lux.Layer = ELayer.Overlay;
				var before = -mMount.Length/2 + mSplitBefore;
				var after  = before + mSplitGap;
				foreach (double len in new[] { before, after }) { 
					var off = new Vector3f(len, 0, 0);
					pts.ForEach(pts => Lux.Draw(EDraw.Line, [.. pts.Select(a => a + off)]));
					}
				Lux.Layer = ELayer.Normal;
				}
			}
		}
	}
