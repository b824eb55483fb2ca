/*
 * Lets the user select entities and move them by a vector. The full selection is every entity
 * flagged IsSelected and moves whole. The partial selection maps picked pieces (points and
 * single-segment plines) to the entity that owns them, so only part of that owner is reshaped. A
 * left press on a selected item records mOrg, dragging updates mVec, and release writes the vector
 * to box 0 and calls Modify; Enter does the same with a typed vector. DrawMore previews the move
 * with red translated copies plus the reshaped segments and bendline ends from
 * GetPartialEntsReplacements, which Modify then commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Flux
{
	internal sealed class DwgPick : DwgWidget
	{
		/// <summary>
		/// Handler that was in place before this widget; Detach puts it back.
		/// </summary>
		private readonly Action<Point2> mClickOnEmptySpace;
		private GroupVModel mGroupVM;
		private XfmVModel mXfmVM;
		/// <summary>
		/// Move vector of the pending edit; zero means there is nothing to preview.
		/// </summary>
		private Vector2 mVec;
		private Entity2Selector mSelector;
		/// <summary>
		/// Maps each partly selected piece to its owning entity.
		/// </summary>
		private Dictionary<Entity2, Entity2> mPartialSel = new Dictionary<Entity2, Entity2>();
		/// <summary>
		/// Drag origin; Nil while no drag on a selected item is in progress.
		/// </summary>
		private Point2 mOrg = Point2.Nil;

		public DwgPick(Drawing2 dwg) : base(dwg, EMode.Pick, 1, 3590, 3591)
		{
			TypingShiftsPhase = true;
			mClickOnEmptySpace = BHub.ClickOnEmptySpace;
		}

		public override void Attach()
		{
			base.Attach();
			Lux.DisablePick = false;
			// The group holds red copies of the moving entities, shown through the translation in
			// mXfmVM.
			mGroupVM = new GroupVModel((string)null, new List<Entity2VM>());
			mXfmVM = new XfmVModel((string)null, Matrix3.Identity, mGroupVM);
			(VM as WidgetVModel).SetChild(mXfmVM);
			Undo.Events += UndoEvent;
			BHub.Selection = FullSel;
			BHub.ClickOnEmptySpace = DwgSelect;
		}

		protected override void Completed()
		{
		}

		public override void Detach()
		{
			base.Detach();
			GlobHost.Display(null);
			BHub.ClickOnEmptySpace = mClickOnEmptySpace;
			Undo.Events -= UndoEvent;
		}

		protected override void DrawMore()
		{
			void AddEntToGroupVM(Entity2 ent)
			{
				Entity2 copy = BA.Clone(ent);
				copy.SetDwg(Dwg);
				copy.Color = Color32.Red;
				copy.IsSelected = false;
				mGroupVM.AddChild(Entity2VM.Make(copy));
			}

			double ZoomInvariantDist(double pixels)
			{
				// Converts a pixel length to a world length by mapping two pixel points, so
				// highlight spacing stays constant on screen.
				return Lux.PixelToWorld(Geo.P2(pixels, 0)).DistTo(Lux.PixelToWorld(Point2.Zero));
			}

			if (mXfmVM == null)
				return;
			mXfmVM.Xfm = Matrix3.Translation((Vector3)mVec);
			// Copies are added once per move, only while the group is still empty and the vector
			// is nonzero; Reset flushes them.
			bool fillGroup = mGroupVM.GetChildVM(0) == null && !mVec.IsZero;
			if (fillGroup)
				FullSel.ForEach(AddEntToGroupVM);

			Lux.Layer = ELayer.Hilite;
			Lux.Color = UILayers.GetColor(ELayer.Hilite, EMood.Hot, Color32.Nil);
			foreach (KeyValuePair<Entity2, Entity2> kvp in PartialSel)
			{
				Entity2 ent = kvp.Key;
				if (ent is E2Point ept)
					Lux.DrawBillboardCircle((Point3)ept.Pt, 10);
				if (ent is E2Pline epl)
				{
					Segment seg = epl.Pline[0];
					// Draws five offset copies on each side, 0.3 to 1.5 pixels out, giving a band
					// around a picked segment.
					double step = 0.3;
					for (int i = 1; i <= 5; i++)
					{
						double dist = ZoomInvariantDist(i * step);
						Lux.DrawPline(seg.Offset(-dist).ToPline());
						Lux.DrawPline(seg.Offset(dist).ToPline());
					}
				}
				if (fillGroup)
					AddEntToGroupVM(ent);
			}

			if (mVec.IsZero)
				return;

			using (new PropMemo(typeof(Lux), "Color", Color32.Red))
			{
				Dictionary<Entity2, object> replacements = GetPartialEntsReplacements();
				foreach (KeyValuePair<Entity2, object> kvp in replacements)
				{
					Entity2 ent = kvp.Key;
					if (ent is E2Pline)
					{
						if (kvp.Value is Dictionary<int, Segment> segs)
							segs.Values.ForEach(s => Lux.DrawPline(s.ToPline()));
					}
					if (ent is E2Bendline ebl)
					{
						if (kvp.Value is Dictionary<int, Point2> pts)
						{
							var lines = new List<Point2>();
							foreach (KeyValuePair<int, Point2> pk in pts)
							{
								int idx = pk.Key;
								lines.Add(pk.Value);
								// Bendline points pair up as 0-1, 2-3 and so on, so index 3 pairs
								// with 2 and index 4 with 5. The partner comes from the moved
								// points if it moved too, otherwise from the bendline itself, so
								// each moved end is drawn as a full line.
								int other = idx % 2 == 1 ? idx - 1 : idx + 1;
								if (!pts.TryGetValue(other, out Point2 otherPt))
									otherPt = ebl.Pts[other];
								lines.Add(otherPt);
							}
							Lux.Linetype = UILayers.Get(ebl.Angle > 0 ? ELayer.BendUp : ELayer.BendDown).LineType;
							Lux.Draw(EDraw.Lines, lines);
						}
					}
				}
			}
		}

		protected override void OnMouse(int phase, bool click)
		{
			if (click && UI.ShiftPressed && UI.CtrlPressed)
			{
				// A Shift+Ctrl click on a closed pline replaces the selection with the entities
				// inside it, the border excluded. Points, texts, dimension points and spline outer
				// points must pass QContains. Plines and inserts only need their bounds inside the
				// border's bounds, and bendlines need both tests.
				if (Snap.Entity is E2Pline border && border.Pline.IsClosed)
				{
					Pline pl = border.Pline;
					var sel = new List<Entity2>();
					foreach (Entity2 e in Dwg.Entities)
					{
						if (e == border)
							continue;
						if (e is E2Point ept && pl.QContains(ept.Pt))
							sel.Add(ept);
						if (e is E2Pline epl)
						{
							if (pl.Bound.Contains(epl.Bound))
								sel.Add(epl);
						}
						if (e is E2Bendline ebl)
						{
							if (pl.Bound.Contains(ebl.Bound) && ebl.Pts.All(pl.QContains))
								sel.Add(ebl);
						}
						if (e is E2Text etx && pl.QContains(etx.Pt))
							sel.Add(etx);
						if (e is E2Dimension edim)
						{
							// A dimension whose def point and text midpoint are both at the origin
							// is tested by its bounds instead.
							if (edim.PtDef.Equals(Point2.Zero) && edim.PtTxtMid.Equals(Point2.Zero) && pl.Bound.Contains(edim.Bound))
								sel.Add(edim);
							else if (pl.QContains(edim.PtDef) && pl.QContains(edim.PtTxtMid))
								sel.Add(edim);
						}
						if (e is E2Spline esp && esp.GetOuterPoints().All(pl.QContains))
							sel.Add(esp);
						if (e is E2Insert eins)
						{
							if (pl.Bound.Contains(eins.Bound))
								sel.Add(eins);
						}
					}
					BHub.Selection = sel;
				}
			}
		}

		public override void OnMouse(EMouse em)
		{
			base.OnMouse(em);
			switch (em)
			{
				case EMouse.LeftDown:
					Entity2 ent = Snap.Entity;
					if (ent == null)
						return;
					// A drag starts on a fully selected entity or on a partial piece lying exactly
					// at P0. Clearing the empty-space handler keeps the press from starting a new
					// selection.
					if (FullSel.Contains(ent) || PartialSel.Keys.Any(e => e.DistTo(P0).IsZero()))
					{
						mOrg = P0;
						BHub.ClickOnEmptySpace = null;
						// The event is left unhandled only when a modifier is held over a fully
						// selected entity.
						GLMouse.Handled = GLMouse.Modifiers == EModifiers.None || !FullSel.Contains(ent);
					}
					return;
				case EMouse.Drag:
					if (!mOrg.IsNil)
						mVec = P0 - mOrg;
					return;
				case EMouse.LeftUp:
					mPartialSel = mSelector?.PartialSel ?? new Dictionary<Entity2, Entity2>();
					// Pieces whose owner is itself selected are dropped, since that owner already
					// moves whole with the full selection.
					mPartialSel.Where(kvp => kvp.Value.IsSelected).ToArray().ForEach(kvp => mPartialSel.Remove(kvp.Key));
					if (!mOrg.IsNil)
					{
						Set(0, mVec, true);
						Modify();
						BHub.ClickOnEmptySpace = DwgSelect;
					}
					return;
			}
		}

		protected internal override void PanelKeyPressed(Key key)
		{
			base.PanelKeyPressed(key);
			if (key == Key.Escape)
				Reset();
			// Enter commits whatever is in mVec, which typing into boxes 0 and 1 fills.
			if (key == Key.Enter)
				Modify();
		}

		protected override void TypedIn(int box, double value)
		{
			switch (box)
			{
				case 0:
					mVec.X = value;
					return;
				case 1:
					mVec.Y = value;
					return;
			}
		}

		/// <summary>
		/// The result maps each affected pline to replacement segments by index, and each affected
		/// bendline to its moved points by index, or to null when those moves are discarded. Partly
		/// selected segments move first, then partly selected points move the ends of the segments
		/// around them. Next, unmoved neighbour segments are reshaped to stay joined, and last any
		/// bendline whose new points are out of order is discarded.
		/// </summary>
		private Dictionary<Entity2, object> GetPartialEntsReplacements()
		{
			var res = new Dictionary<Entity2, object>();
			Matrix2 xfm = Matrix2.Translation(mVec);
			HashSet<E2Point> points = PartialSel.Keys.OfType<E2Point>().ToHashSet();
			E2Pline[] plines = PartialSel.Keys.OfType<E2Pline>().ToArray();

			foreach (E2Pline epl in plines)
			{
				Segment s = epl.Pline[0];
				if (PartialSel[epl] is E2Pline owner)
				{
					Pline pl = owner.Pline;
					// A partial segment finds its index in the owner by the node closest to its
					// start. Points at its ends are removed so the next loop does not move those
					// nodes a second time.
					int node = pl.GetClosestNode(s.A);
					AddSegment(owner, node, new Segment(s.A * xfm, s.Center * xfm, s.B * xfm, s.IsCCW));
					points.RemoveWhere(p => p.Pt.EQ(s.A) || p.Pt.EQ(s.B));
				}
			}

			foreach (E2Point ept in points)
			{
				if (PartialSel[ept] is E2Pline owner)
				{
					Pline pl = owner.Pline;
					int node = pl.GetClosestNode(ept.Pt);
					// On an open pline the last node starts no segment and node 0 ends none, hence
					// both checks. On a closed pline the previous index wraps, so node 0 reshapes
					// the last segment.
					if (node < pl.Count)
					{
						Segment seg = pl[node];
						AddSegment(owner, node, Reshape(seg, seg.A * xfm, seg.B));
					}
					if (pl.IsClosed || node > 0)
					{
						int prev = (node - 1 + pl.Count) % pl.Count;
						Segment seg = pl[prev];
						AddSegment(owner, prev, Reshape(seg, seg.A, seg.B * xfm));
					}
				}
			}

			E2Pline[] changedPlines = res.Keys.OfType<E2Pline>().ToArray();
			foreach (E2Pline epl in changedPlines)
			{
				var segs = res[epl] as Dictionary<int, Segment>;
				Pline pl = epl.Pline;
				// Neighbours are found with wrap-around, then cut off at the ends of open plines.
				// A neighbour that is already replaced is left alone; otherwise its shared end is
				// pulled to the moved segment so the pline stays connected.
				for (int i = 0; i < pl.Count; i++)
				{
					if (!segs.ContainsKey(i))
						continue;
					int prev = (i - 1 + pl.Count) % pl.Count;
					int next = (i + 1) % pl.Count;
					Segment seg = segs[i];
					if (pl.IsOpen)
					{
						if (i == 0)
							prev = -1;
						if (i == pl.Count - 1)
							next = -1;
					}
					if (prev != -1 && !segs.ContainsKey(prev))
					{
						Segment prevSeg = pl[prev];
						if (!prevSeg.B.EQ(seg.A))
							AddSegment(epl, prev, Reshape(prevSeg, prevSeg.A, seg.A));
					}
					if (next != -1 && !segs.ContainsKey(next))
					{
						Segment nextSeg = pl[next];
						if (!seg.B.EQ(nextSeg.A))
							AddSegment(epl, next, Reshape(nextSeg, seg.B, nextSeg.B));
					}
				}
			}

			E2Bendline[] changedBendlines = res.Keys.OfType<E2Bendline>().ToArray();
			foreach (E2Bendline ebl in changedBendlines)
			{
				if (!IsBendlineValid(ebl))
					DropBendline(ebl);
			}
			return res;

			void AddSegment(E2Pline ep, int idx, Segment newSeg)
			{
				// The first segment stored for an index wins and later calls for it are ignored;
				// only a newly stored segment moves bendline ends.
				if (!res.ContainsKey(ep))
					res.Add(ep, new Dictionary<int, Segment>());
				var segments = res[ep] as Dictionary<int, Segment>;
				if (!segments.ContainsKey(idx))
				{
					segments.Add(idx, newSeg);
					// The lookup finds the bendline point lying on the original segment at idx, so
					// bendline ends touching that segment follow it.
					MoveBendlineEnds(newSeg, b => b.Pts.IndexOf(p => ep.Pline[idx].DistToSq(p, false).IsZero(1e-12)));
				}
			}

			Segment Reshape(Segment src, Point2 a, Point2 b)
			{
				// A straight segment just takes the new ends. An arc is refitted through the new
				// ends and its old midpoint shifted by half the move vector; if those three points
				// give no circle, the old center is kept.
				if (!src.IsCurved)
					return new Segment(a, b);
				Point2 mid = src.Midpoint + mVec / 2;
				Point2 center = Geo.Get3PCircleCenter(a, mid, b);
				if (center.IsNil)
					center = src.Center;
				return new Segment(a, center, b, src.IsCCW);
			}

			void MoveBendlineEnds(Segment movedSeg, Func<E2Bendline, int> getEndPtIdx)
			{
				foreach (E2Bendline bend in Dwg.Bendlines)
				{
					// Bendlines whose moves are already discarded are skipped.
					if (res.ContainsKey(bend) && res[bend] == null)
						continue;
					int endIdx = getEndPtIdx(bend);
					if (endIdx == -1)
						continue;
					// The moved segment is intersected with the line through the bendline's first
					// and last points. The hit nearest the partner of the moving end is used, so
					// the end slides along the bendline.
					var bendSeg = new Segment(bend.Pts[0], bend.Pts.Last());
					Point2[] hits = movedSeg.GetIntersections(bendSeg, true, false, true);
					if (hits.IsBlank())
						continue;
					hits = hits.Where(p => !p.IsNil).ToArray();
					if (hits.IsBlank())
						continue;
					int otherIdx = endIdx % 2 == 1 ? endIdx - 1 : endIdx + 1;
					SetBendPt(bend, endIdx, hits.MinBy(bend.Pts[otherIdx].DistToSq));
				}
			}

			void SetBendPt(E2Bendline bend, int idx, Point2 pt)
			{
				if (!res.ContainsKey(bend))
					res.Add(bend, new Dictionary<int, Point2>());
				if (res[bend] is Dictionary<int, Point2> bendPts)
					bendPts[idx] = pt;
			}

			void DropBendline(E2Bendline bend)
			{
				// Null marks the bendline's moves as discarded: the preview draws nothing for it
				// and Modify keeps its points.
				res[bend] = null;
			}

			bool IsBendlineValid(E2Bendline bend)
			{
				// Only bendlines with moved points are checked. The new first and last points must
				// differ, and they are swapped if their direction no longer matches the original.
				// Each moved point must then lie, by its position along that line, between its
				// neighbours, so the point order is kept.
				var dict = res[bend] as Dictionary<int, Point2>;
				if (dict != null)
				{
					int count = bend.Pts.Length;
					Point2 first = PtAt(0);
					Point2 last = PtAt(count - 1);
					if (first.EQ(last))
						return false;
					if (!first.AngleTo(last).EQ(bend.Pts[0].AngleTo(bend.Pts[count - 1])))
						BA.Swap(ref first, ref last);
					var line = new Segment(first, last);
					foreach (KeyValuePair<int, Point2> kvp in dict)
					{
						int idx = kvp.Key;
						Point2 before = PtAt(idx - 1);
						Point2 after = PtAt(idx + 1);
						double min = before.IsNil ? double.MinValue : line.GetLie(before);
						double max = after.IsNil ? double.MaxValue : line.GetLie(after);
						if (!line.GetLie(kvp.Value).Between(min, max))
							return false;
					}
				}
				return true;

				// Returns the moved point if there is one, else the original, else Nil outside the
				// array; a Nil neighbour leaves that side unbounded.
				Point2 PtAt(int idx)
				{
					if (dict.TryGetValue(idx, out Point2 pt))
						return pt;
					if (!idx.Between(0, bend.Pts.Length - 1))
						return Point2.Nil;
					return bend.Pts[idx];
				}
			}
		}

		private void DwgSelect(Point2 pt)
		{
			// The current partial selection is handed to the new selector only while Shift is
			// held.
			mSelector = new Entity2Selector(Dwg, UI.ShiftPressed ? PartialSel : null);
		}

		private void Modify()
		{
			Matrix2 xfm = Matrix2.Translation(mVec);
			// FullSel is captured before removal because it is recomputed from the drawing on
			// every read.
			Entity2[] full = FullSel;
			Dwg.Entities.RemoveRange(FullSel);
			foreach (Entity2 ent in full)
			{
				Entity2 moved = BA.Clone(ent);
				moved.XForm(xfm);
				Dwg.Entities.Add(moved);
			}

			// Owners of partial pieces are removed here and added back once they are rebuilt from
			// the replacements.
			Entity2[] owners = PartialSel.Values.Distinct().ToArray();
			Dwg.Entities.RemoveRange(owners);
			Dictionary<Entity2, object> replacements = GetPartialEntsReplacements();
			foreach (KeyValuePair<Entity2, object> kvp in replacements)
			{
				Entity2 entOld = kvp.Key;
				Entity2 entNew = null;
				if (entOld is E2Pline epl)
				{
					var pl = new Pline { IsClosed = epl.Pline.IsClosed };
					var segs = kvp.Value as Dictionary<int, Segment>;
					for (int i = 0; i < epl.Pline.Count; i++)
					{
						Segment s = segs.ContainsKey(i) ? segs[i] : epl.Pline[i];
						pl.Add(s);
						// An open pline gets the last segment's end point added so its final
						// vertex is kept.
						if (i == epl.Pline.Count - 1 && pl.IsOpen)
							pl.Add(s.B);
					}
					entNew = new E2Pline(pl);
				}
				if (entOld is E2Bendline ebl)
				{
					E2Bendline copy = BA.Clone(ebl);
					if (kvp.Value is Dictionary<int, Point2> pts)
						pts.ForEach(kvp2 => copy.Pts[kvp2.Key] = kvp2.Value);
					entNew = copy;
					Dwg.Entities.Remove(ebl);
				}
				// Partial pieces are re-pointed to the rebuilt owner so a further move finds the
				// entity now in the drawing.
				Entity2[] keys = PartialSel.Where(e => e.Value == entOld).Select(e => e.Key).ToArray();
				foreach (Entity2 key in keys)
					PartialSel[key] = entNew;
				Dwg.Entities.Add(entNew);
			}

			// The pieces themselves are translated last, so they sit on the moved geometry.
			PartialSel.Keys.ForEach(e => e.XForm(xfm));
			Dwg.PFire(EProp.Entities);
			Dwg.PFire(EProp.Selection);
			Undo.Mark(Mode.XL());
			Redraw();
			Reset();
		}

		private void Reset()
		{
			// Clears the pending move, the drag origin and the red copies, and reinstalls the
			// selection handler.
			mVec = Vector2.Zero;
			mOrg = Point2.Nil;
			mGroupVM.FlushChildren();
			BHub.Selection = FullSel;
			BHub.ClickOnEmptySpace = DwgSelect;
		}

		private void UndoEvent(Undo.EUndoEvent e)
		{
			if (e == Undo.EUndoEvent.Undone || e == Undo.EUndoEvent.Redone)
			{
				// Undo or redo drops the selector and the cached partial selection, so no pieces
				// from before the change are moved later.
				mSelector = null;
				Redraw();
				mPartialSel.Clear();
			}
		}

		private Entity2[] FullSel => Dwg.Entities.Where(e => e.IsSelected).ToArray();

		private Dictionary<Entity2, Entity2> PartialSel
		{
			get
			{
				// Prefers the selector's non-empty partial selection and caches it; otherwise the
				// last cached one is returned.
				if (mSelector == null || mSelector.PartialSel.Count == 0)
					return mPartialSel;
				return mPartialSel = mSelector.PartialSel;
			}
		}
	}
}
