/*
 * Interactive drawing tools that edit notches in polylines, offset polylines and bend lines, and
 * mirror, move or rotate a selection. Each tool handles picks in its mouse handler phase by phase,
 * keeps values in the panel text boxes through Set and TypedIn, and redraws a preview from the
 * same state. Each tool writes its result to the drawing in its Completed method, or through
 * GetXfm for the transform tools. The notch tools rebuild a polyline with Detoured or GetDetour,
 * which splice a replacement path in at a given point. Offset recomputes its preview clone after
 * every mouse move and typed value, and commits that clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
	/// <summary>
	/// Three-phase tool. The first two picks are the segments on either side of an existing notch,
	/// and they fix the kind of copy and the base notch. The third pick is the target segment or
	/// corner. Copies are recomputed whenever the cursor or the typed pitch or count changes.
	/// </summary>
	internal class NotchCopy : DwgWidget
	{
		enum EKind { Arc, Corner, Edge }

		/// <summary>
		/// Static, so the last pitch and copy count carry over to the next use of the tool; Attach
		/// loads them back into the text boxes.
		/// </summary>
		static double Pitch = 0.0;
		static int Copies = 1;

		EKind mType;
		Pline mBaseNotch;
		Pline[] mNotches;
		E2Pline mE2P;
		Segment? mS1, mS2;

		public NotchCopy(Drawing2 dwg) : base(dwg, EMode.CopyNotch, 3, 3576, 3579)
		{
			SetInputType(1, EWidgetInput.Number);

			TypingShiftsPhase = false;
			KeyboardMouseTandem = true;
		}

		public override void Attach()
		{
			base.Attach();
			Set(0, Pitch, true); Set(1, Copies, true);
		}

		protected override void Completed()
		{
			if (mNotches == null)
				GetNotches();

			if (mNotches == null)
				return;

			// The notches are spliced into a clone of the entity under the cursor, which need not
			// be the entity the notch came from. That clone then replaces the entity in the
			// drawing on the same layer. Any Detoured call that returns null leaves the polyline
			// unchanged.
			var e2p = Snap.Entity as E2Pline;
			if (e2p != null)
			{
				var pl = e2p.Pline.Clone();
				switch (mType)
				{
					case EKind.Arc:
						{
							var seg = Snap.Segment.Value;
							// Only arc notches whose two end points both fall within the snapped
							// arc's 0..1 parameter range are applied. The range is checked after
							// rounding to five decimals, so an end point sitting exactly on an arc
							// end is not lost to round-off.
							var notches = mNotches.Where(n => new[] { n.P1, n.P2 }.Select(seg.GetLie).Select(l => l.Round(5)).All(l => l.Between(0, 1))).ToArray();
							foreach (var notch in notches)
								pl = pl.Detoured(notch, notch.P1.Midpoint(notch.P2)) ?? pl;
						}
						break;

					case EKind.Corner:
						// A corner copy is spliced in at the polyline node nearest the last cursor
						// point, which GetCornerNotches already required to sit on a node.
						pl = pl.Detoured(mNotches[0], pl.GetNode(pl.GetClosestNode(PtRecent))) ?? pl;
						break;

					case EKind.Edge:
						foreach (var notch in mNotches)
							pl = pl.Detoured(notch, notch.P1.Midpoint(notch.P2)) ?? pl;
						break;
				}
				Dwg.Replace(e2p, new E2Pline(pl) { Layer = e2p.Layer });
			}
			Finally();
		}

		/// <summary>
		/// In phases 0 and 1 the picked segments are highlighted and the base notch is drawn in
		/// blue on the auxiliary layer. In phase 2, while no valid copy exists, a dashed ghost of
		/// the base notch is centred on the cursor. The saved layer is restored before the copies
		/// are drawn.
		/// </summary>
		protected override void DrawMore()
		{
			if (Phase < 2)
			{
				Lux.DrawPline(mS1?.ToPline());
				Lux.DrawPline(mS2?.ToPline());
			}
			var layer = Lux.Layer; Lux.Layer = ELayer.Aux; Lux.Color = Color32.Blue;
			if (Phase == 1)
				Lux.DrawPline(mBaseNotch);

			if (Phase == 2 && mNotches == null)
			{
				Lux.Linetype = ELType.LongDashed;
				Lux.DrawPline(mBaseNotch.Clone().Move(P2 - mBaseNotch.P1.Midpoint(mBaseNotch.P2)));
			}
			Lux.Layer = layer;

			mNotches?.ForEach(Lux.DrawPline);
		}

		/// <summary>
		/// Phase 0 remembers the entity and segment under the cursor. Phase 1 classifies the second
		/// segment against the first, extracts the notch lying between the picks, and rejects the
		/// click on any mismatch. Phase 2 only refreshes the copies. Its click sets RestartPhase to
		/// 2, so further targets can be clicked without repicking the notch.
		/// </summary>
		protected override void OnMouse(int phase, bool click)
		{
			if (phase == 0)
			{
				mE2P = Snap.Entity as E2Pline;
				mS1 = Snap.Segment;

				if (click)
					RejectClick = mE2P == null || mS1 == null;
			}

			if (phase == 1)
			{
				mBaseNotch = null;
				if (mType == EKind.Arc)
					mNotches = null;

				mS2 = Snap.Segment;
				if (mS2 == null)
				{
					RejectClick = true;
					return;
				}

				// Picking the same segment twice is allowed only on a major arc. There the notch
				// has cut the circle so that both sides of the notch lie on one arc segment.
				bool same = mS1.Value.EQ(mS2.Value), major = same && mS1.Value.IsCurved && mS1.Value.IsMajorArc;
				if (same && !major)
				{
					RejectClick = true;
					return;
				}

				// Collinear or co-circular neighbours give an edge or arc copy. A right angle
				// between the neighbours means the notch sits in a corner. Any other pair cannot
				// be handled and the click is rejected.
				if (mS1.Value.IsExtensionOf(mS2.Value))
					mType = mS1.Value.IsCurved ? EKind.Arc : EKind.Edge;
				else if (mS1.Value.IsPerpendicularTo(mS2.Value))
					mType = EKind.Corner;
				else
				{
					RejectClick = true;
					return;
				}

				mBaseNotch = mE2P.Pline.GetNotch(P0, P1);
				if (mBaseNotch == null)
					RejectClick = true;

				// Arc copies are placed on the source arc itself, so they are computed here and
				// the click advances straight past the target phase.
				if (mType == EKind.Arc)
				{
					GetNotches();
					RejectClick = mNotches == null;
				}

				if (click && !RejectClick)
				{
					if (mType == EKind.Arc)
						Phase++;

					// Pitch and count do not apply to a single corner notch, so both text boxes
					// are disabled, with a tip, for that kind.
					bool enable = mType != EKind.Corner;
					string tip = enable ? null : string.Format(3580.XL(), "Corner-notch");
					Panel.EnableTextBox(enable, 0, tip);
					Panel.EnableTextBox(enable, 1, tip);
					Panel.PhaseArgs = new[] { mType.XL().ToLower() };
				}
			}

			if (phase == 2)
			{
				GetNotches();

				var e2p = Snap.Entity as E2Pline;
				if (e2p == null)
					return;

				if (click)
				{
					if (e2p == null)
					{
						RejectClick = true;
						return;
					}

					RestartPhase = 2;
				}
			}
		}

		/// <summary>
		/// A typed count is truncated to an integer and clamped to 0..512, then written back to the
		/// box. Any typed value triggers an immediate recompute of the copies.
		/// </summary>
		protected override void TypedIn(int box, double value)
		{
			switch (box)
			{
				case 0:
					Pitch = value;
					break;

				case 1:
					Set(1, Copies = ((int)value).Clamp(0, 512), true);
					break;
			}
			GetNotches();
		}

		protected internal override void PanelKeyPressed(System.Windows.Input.Key key)
		{
			base.PanelKeyPressed(key);
			if (key == System.Windows.Input.Key.Escape)
			{
				RestartPhase = 0;
				Finally();
			}
		}

		/// <summary>
		/// Builds one segment running from the outer end of s1 to the outer end of s2, spanning the
		/// gap the notch occupies. For example, with s1 from (0,0) to (10,0) and s2 from (14,0) to
		/// (20,0), s2.B lies at parameter 2, so the result runs from (0,0) to (20,0).
		/// </summary>
		Segment CreateSuperSeg(Segment s1, Segment s2)
		{
			Point2 a = s1.A, b = s1.B;

			// The parameter of s2.B along s1 tells which side s2 lies on. Below 0 means s2
			// precedes s1, so its start becomes the new start. Above 1 means s2 follows, so its
			// end becomes the new end.
			var lie = s1.GetLie(s2.B);
			if (lie < 0)
				a = s2.A;
			else if (lie > 1)
				b = s2.B;

			if (!s1.IsCurved)
				return new Segment(a, b);
			else
				return new Segment(a, s1.Center, b, s1.IsCCW);
		}

		/// <summary>
		/// Notifies listeners of the two cell properties. It then clears all picked state and
		/// re-enables the text boxes, but only when the tool is returning to phase 0. When
		/// RestartPhase is 2, the picked notch is kept for the next target.
		/// </summary>
		void Finally()
		{
			Dwg.PFire(EProp.CellID2);
			Dwg.PFire(EProp.CellID3);

			if (RestartPhase == 0)
			{
				mE2P = null; mNotches = null; mBaseNotch = null;
				Snap.RefPoint = Point2.Nil;
				mS1 = mS2 = null;
				Panel.EnableTextBox(true, 0);
				Panel.EnableTextBox(true, 1);
			}
		}

		/// <summary>
		/// Resets the copies first, so any missing pick or empty snap leaves mNotches null.
		/// Completed and DrawMore read null as "nothing to apply".
		/// </summary>
		void GetNotches()
		{
			mNotches = null;
			if (mE2P == null || mBaseNotch == null || Snap.Entity == null || Snap.Segment == null)
				return;

			switch (mType)
			{
				case EKind.Arc: mNotches = GetArcNotches(); break;
				case EKind.Corner: mNotches = GetCornerNotches(); break;
				case EKind.Edge: mNotches = GetEdgeNotches(); break;
			}
		}

		/// <summary>
		/// Arc copies must be placed on one of the two arcs next to the notch, on the same entity.
		/// Each copy i is moved around the arc centre by (i+1) times Pitch degrees from the notch
		/// start, then turned by that same angle so it stays radial. For example, Pitch 10 with
		/// three copies gives offsets of 10, 20 and 30 degrees.
		/// </summary>
		Pline[] GetArcNotches()
		{
			Segment targ = Snap.Segment.Value;
			if (!targ.IsCurved || (!targ.EQ(mS1.Value) && !targ.EQ(mS2.Value)))
				return null;
			var e2p = Snap.Entity as E2Pline;
			if (mE2P != e2p)
				return null;

			var notches = new Pline[Copies];

			var dAng = Pitch.D2R();
			var basePt = mBaseNotch.P1;
			// The copies run toward whichever side of the base notch the cursor sits on along the
			// arc.
			int sgn = targ.GetLie(PtRecent) > targ.GetLie(basePt) ? 1 : -1;
			// When both picks were the same major arc, the notch lies inside that arc, so the
			// parameter comparison is reversed on the first half of the arc.
			if (mS1.Value.EQ(mS2.Value) && targ.GetLie(PtRecent) < 0.5)
				sgn = -sgn;

			for (int i = 0; i < Copies; i++)
			{
				var notch = mBaseNotch.Clone();
				var ang = sgn * (i + 1) * dAng;
				var pt0 = targ.Center.RadialMove(targ.Radius, targ.Center.AngleTo(basePt) + ang);
				var move = pt0 - basePt;
				notch.Move(move).Rotate(notch.P1, ang);
				
				notches[i] = notch;
			}
			return notches;
		}

		/// <summary>
		/// Moves the base notch to the corner node under the cursor. That node must be a true
		/// 90-degree turn, and its turn sign must agree with the winding so that it is a convex
		/// corner. The notch is then mirrored to match how that corner is oriented relative to the
		/// source corner.
		/// </summary>
		Pline[] GetCornerNotches()
		{
			Segment targ = Snap.Segment.Value;
			var e2p = Snap.Entity as E2Pline;
			if (e2p != mE2P)
				return null;

			Pline pl = e2p.Pline;
			var nodeIdx = pl.GetClosestNode(PtRecent);
			var node = pl.GetNode(nodeIdx);
			// The cursor must coincide with a node to within a squared distance of 1e-12, not just
			// be near one.
			if (node.DistToSq(PtRecent) > 1e-12)
				return null;

			var turnAng = pl.GetTurnAngle(nodeIdx);
			if (!Math.Abs(turnAng).EQ(Math.PI / 2))
				return null;

			if ((pl.Winding == EWinding.CCW && turnAng < 0) || (pl.Winding == EWinding.CW && turnAng > 0))
				return null;

			var notch = mBaseNotch.Clone();
			Point2 isect = default;
			// The infinite lines through the two neighbouring segments meet at the sharp corner
			// the notch replaced. Parallel lines give no corner, and no copy is made.
			if (!Geo.LineXLine(mS1.Value.A, mS1.Value.B, mS2.Value.A, mS2.Value.B, ref isect))
				return null;

			// Restores the sharp corner in a copy of the polyline, rolls that copy to start at the
			// corner, and sums turn angles up to the target node. The sum, normalised, is the
			// rotation between the source corner and the target corner.
			var pl2 = pl.Detoured(new Pline().AddM(notch.P1, isect, notch.P2), isect);
			pl2 = pl2.DiscretizeP(1);

			var idxAdj = pl2.GetClosestNode(isect);
			pl2.Roll(idxAdj);
			var idxNode = pl2.GetClosestNode(node);

			var curAng = Enumerable.Range(1, idxNode).Sum(i => pl2.GetTurnAngle(i));
			curAng = Geo.NormalizeAngle(curAng);

			// A relative turn of +90 or -90 degrees is handled by a mirror along or across the
			// target segment's direction. A turn of 180 degrees is handled by two perpendicular
			// mirrors through the node, which together act as a half turn. A turn of 0 needs
			// nothing, and any other angle is rejected.
			notch.Move(node - isect);
			if (curAng.EQ(Math.PI / 2))
				notch.Xform(Matrix2.Mirror(node, node.RadialMove(1, pl[nodeIdx].GetSlopeAt(0))));
			else if (curAng.EQ(-Math.PI / 2))
				notch.Xform(Matrix2.Mirror(node, node.RadialMove(1, pl[nodeIdx].GetSlopeAt(0) + Math.PI / 2)));
			else if (curAng.EQ(Math.PI))
			{
				notch.Xform(Matrix2.Mirror(node, node.RadialMove(1, Math.PI / 2)));
				notch.Xform(Matrix2.Mirror(node, node.RadialMove(1, 0.0)));
			}
			else if (!curAng.IsZero())
				return null;

			return new[] { notch };
		}

		/// <summary>
		/// Lays copies along a straight target edge from the end nearer the cursor, stepping away
		/// from that end. The first copy is offset by Pitch, and each following one by Pitch plus
		/// the notch chord width. For example, Pitch 5 with chord 2 puts copies at 5, 12 and 19
		/// from the end.
		/// </summary>
		Pline[] GetEdgeNotches()
		{
			Segment targ = Snap.Segment.Value;
			if (targ.IsCurved)
				return null;
			var e2p = Snap.Entity as E2Pline;
			if (e2p == null)
				return null;

			var notches = new Pline[Copies];
			var supSeg = CreateSuperSeg(mS1.Value, mS2.Value);

			var dist = mBaseNotch.P1.DistTo(mBaseNotch.P2);
			var start = targ.GetLie(PtRecent) < 0.5;
			var basePt = mBaseNotch.P1;
			var oppPt = mBaseNotch.P2;
			// Orders the chord ends along the spanning segment so that basePt is always the end
			// nearer its start.
			if (supSeg.GetLie(basePt) > supSeg.GetLie(oppPt))
				(basePt, oppPt) = (oppPt, basePt);

			var angNotch = supSeg.Slope;
			var angFlag = angNotch;
			if (!start)
				angFlag += Math.PI;
			var notchPl = mBaseNotch.Clone();
			// When the notch sat in the opposite half of its own edge from the end being copied
			// from, it is mirrored across its chord's perpendicular, which makes the layout
			// symmetric.
			var onLeft = supSeg.GetLie(basePt.Midpoint(oppPt)) < 0.5;
			if (start != onLeft)
			{
				var ctr_notch = notchPl.P1.Midpoint(notchPl.P2);
				notchPl.Xform(Matrix2.Mirror(ctr_notch, ctr_notch.RadialMove(1, angFlag + Math.PI / 2)));
			}
			// When the target loop differs from the source in being outer or inner, the notch is
			// flipped across its chord so that it cuts into the material on the other side.
			if (e2p.Pline.IsOuter != mE2P.Pline.IsOuter)
				notchPl.Xform(Matrix2.Mirror(notchPl.P1, notchPl.P2));

			// Positions are laid out along the source edge direction, starting from the target end
			// points. Starting from B, one chord width is stepped back first so that the last
			// chord end lands Pitch from B.
			Point2 pos = start ? targ.A : targ.B.RadialMove(dist, angFlag);
			pos = pos.RadialMove(Pitch, angFlag);
			for (int i = 0; i < Copies; i++)
			{
				notches[i] = notchPl.Clone().Move(pos - mBaseNotch.P1);
				pos = pos.RadialMove(Pitch + dist, angFlag);
			}

			var node = start ? targ.A : targ.B;
			// Rotates all copies about the chosen end node by the slope difference between target
			// and source edges, which aligns the copies with the target edge.
			var angDiff = targ.Slope - angNotch;
			notches.ForEach(d => d.Rotate(node, angDiff));

			return notches;
		}
	}

	#region NotchDelete / Mirror

	sealed class NotchDelete : MirrorDeleteNotchBase
	{
		public NotchDelete(Drawing2 dwg) : base(dwg, EMode.DeleteNotch) { }

		/// <summary>
		/// Returns the path that replaces the notch between the two picked segments. PtDiscard is
		/// set to a point on the part to be dropped, by default the middle of the segment after the
		/// lower index. Null means the picks cannot bound a removable notch.
		/// </summary>
		protected override Pline GetDetour()
		{
			if (mEP == null || SegIdx2 == -1)
				return null;

			var pl = mEP.Pline;
			var nSegs = pl.Count;
			var startIdx = Math.Min(mIdx, SegIdx2);
			var endIdx = Math.Max(mIdx, SegIdx2);
			var s1 = pl[startIdx];
			var s2 = pl[endIdx];
			if (s1.IsCurved ^ s2.IsCurved)
				return null;

			PtDiscard = pl[(startIdx + 1) % nSegs].Midpoint;
			if (!s1.IsCurved)
			{
				if (s1.Slope.EQ(s2.Slope))
				{
					if (startIdx == endIdx || s2.A.DistToLineSq(s1.A, s1.B) > 1e-12)
						return null;
					// When s2 starts at or before s1's start, the notch crosses the polyline's
					// start. The bridge then runs from s2.B back to s1.A, and the discard point
					// moves past the higher index.
					if (s1.GetLie(s2.A) < 1e-6)
					{
						PtDiscard = pl[(endIdx + 1) % nSegs].Midpoint;
						return Pline.MakeLine(s2.B, s1.A);
					}
					return Pline.MakeLine(s1.B, s2.A);
				}

				var isects = s1.GetIntersections(s2, true, true, true);
				if (isects == null)
					return null;

				var isect = isects[0];
				var lie1 = s1.GetLie(isect);
				var lie2 = s2.GetLie(isect);
				// The notch can be removed only if the corner lies beyond one segment and before
				// the other. Both before, both after, or both containing it means no notch lies
				// between them.
				if ((lie1 < 0.0 && lie2 < 0.0) || (lie1 > 1.0 && lie2 > 1.0)
					|| ((lie1 >= 0.0 && lie1 <= 1.0) && (lie2 >= 0.0 && lie2 <= 1.0)))
					return null;
				// Rejects segments whose extensions already meet exactly at their ends, since
				// there is no notch to replace.
				if ((Math.Min(lie1, lie2).EQ(0.0) && Math.Max(lie1, lie2).EQ(1.0)))
					return null;
				if (lie1 > 1.0 && lie2 < 0.0)
					return new Pline().Add(s1.B).Add(isect).Add(s2.A);
				if (lie1 < 0.0 && lie2 > 1.0)
				{
					PtDiscard = pl[(endIdx + 1) % nSegs].Midpoint;
					return new Pline().Add(s2.B).Add(isect).Add(s1.A);
				}
			}
			else
			{
				if (!(s1.Center.EQ(s2.Center) && s1.Radius.EQ(s2.Radius)))
					return null;

				// With a single arc picked twice, the bridge continues round the same circle from
				// its end back to its start.
				if (startIdx == endIdx)
					return Pline.MakeArc(s1.B, s1.Center, s1.A, s1.IsCCW);

				if (pl.IsClosed)
				{
					// On a closed polyline, the s2 end nearer the pick is used. When that end
					// precedes s1, the notch wraps past the start, so the arc runs in the other
					// order and the discard point moves.
					var idx = P1.DistToSq(s2.A) > P1.DistToSq(s2.B) ? s2.B : s2.A;
					if (s1.GetLie(idx) < 0)
					{
						PtDiscard = pl[(endIdx + 1) % nSegs].Midpoint;
						return Pline.MakeArc(idx, s1.Center, s1.A, s1.IsCCW);
					}
					else
						return Pline.MakeArc(s1.B, s1.Center, idx, s1.IsCCW);
				}
				else
					return Pline.MakeArc(s1.B, s1.Center, s2.A, s1.IsCCW);
			}
			return null;
		}
	}

	sealed class NotchMirror : MirrorDeleteNotchBase
	{
		public NotchMirror(Drawing2 dwg) : base(dwg, EMode.MirrorNotch) { }

		/// <summary>
		/// Returns the notch between the two picked segments reflected within its own gap, with
		/// PtDiscard set at the middle of the original notch.
		/// </summary>
		protected override Pline GetDetour()
		{
			if (mEP == null || SegIdx2 == -1)
				return null;

			var pl = mEP.Pline;
			var idx1 = Math.Min(mIdx, SegIdx2);
			var idx2 = Math.Max(mIdx, SegIdx2);
			var s1 = pl[idx1];
			var s2 = pl[idx2];
			if (s1.IsCurved ^ s2.IsCurved)
				return null;

			if (!s1.IsCurved)
			{
				var ang1 = s1.Slope;
				var ang2 = s2.Slope;

				if (ang1.EQ(ang2))
				{
					if (idx1 == idx2 || s2.A.DistToLineSq(s1.A, s1.B) > 1e-12)
						return null;
					var parallelNotch = pl.GetNotch(P0, P1);
					if (parallelNotch == null)
						return null;
					PtDiscard = parallelNotch.GetPointAt(0.5);
					// Collinear neighbours: the notch is reflected across the perpendicular
					// through the midpoint of the gap, and the wrap-around order is handled as in
					// NotchDelete.
					var pt = s1.GetLie(s2.A) < 1e-6 ? s2.B.Midpoint(s1.A) : s1.B.Midpoint(s2.A);
					return parallelNotch.Xform(Matrix2.Mirror(pt, pt.RadialMove(100, Math.PI / 2 + ang1)));
				}

				var points = s1.GetIntersections(s2, true, true, true);
				if (points == null)
					return null;
				var isect = points[0];
				// An intersection at any segment end is rejected. The ordering checks below
				// require the corner to be farther from each segment's outer end than its inner
				// end.
				if (isect.DistToSq(s2.A).EQ(0) || isect.DistToSq(s2.B).EQ(0)
					|| isect.DistToSq(s1.A).EQ(0) || isect.DistToSq(s1.B).EQ(0))
					return null;
				var lie1 = s1.GetLie(isect);
				var lie2 = s2.GetLie(isect);
				if (lie1 > 1.0 && lie2 < 0.0)
				{
					if (isect.DistToSq(s1.B) > isect.DistToSq(s2.B) || isect.DistToSq(s2.A) > isect.DistToSq(s1.A))
						return null;
				}
				if (lie1 < 0.0 && lie2 > 1.0)
				{
					if (isect.DistToSq(s2.B) > isect.DistToSq(s1.B) || isect.DistToSq(s1.A) > isect.DistToSq(s2.A))
						return null;
				}
				var notch = pl.GetNotch(P0, P1);
				if (notch == null)
					return null;
				PtDiscard = notch.GetPointAt(0.5);
				// Mirrors about the bisector of the corner's two arms. For example, s1 heading at
				// 0 into the corner and s2 leaving at 90 degrees give (0 + 90 + 180) / 2 = 135
				// degrees, which swaps the notch between the arms.
				var mirrorAngle = (ang1 + ang2 + Math.PI) / 2;
				var notch2 = notch.Xform(Matrix2.Mirror(isect, isect.RadialMove(100, mirrorAngle)));
				if (lie1 > 1.0 && lie2 < 0.0)
				{
					// The replacement runs from s1.A to the mirrored notch, through it, then on to
					// s2.B. TryAppend must join within 1e-3, or the mirror fails.
					var pl3 = Pline.MakeLine(s1.A, notch2.P2);
					if (!pl3.TryAppend(notch2, 0, 1e-3))
						return null;
					return pl3.Add(s2.B);
				}
				if (lie1 < 0.0 && lie2 > 1.0)
				{
					var pl3 = Pline.MakeLine(s2.A, notch2.P2);
					if (!pl3.TryAppend(notch2, 0, 1e-3))
						return null;
					return pl3.Add(s1.B);
				}
			}
			else
			{
				if (!(s1.Center.EQ(s2.Center) && s1.Radius.EQ(s2.Radius)))
					return null;
				var notch = pl.GetNotch(P0, P1);
				if (notch == null)
					return null;
				PtDiscard = notch.GetPointAt(0.5);
				// For an arc, the mirror line runs from the centre through the midpoint of the arc
				// spanning the notch chord, reflecting the notch across its own radial bisector.
				var arc = Pline.MakeArc(notch.P1, s1.Center, notch.P2, s1.IsCCW);
				return notch.Xform(Matrix2.Mirror(s1.Center, arc.GetPointAt(0.5)));
			}
			return null;
		}
	}

	#endregion

	/// <summary>
	/// Two-phase offset tool. The click picks a polyline or bend line and the segment under it.
	/// Moving the cursor sets a signed distance, and each change rebuilds a preview clone that
	/// Completed commits.
	/// </summary>
	internal class Offset : DwgWidget
	{
		Pline[] mPLoops;
		Segment mSeg;
		Entity2 mEnt;
		Entity2 mClone;

		public Offset(Drawing2 dwg) : base(dwg, EMode.Offset, 2, 3573, 3575)
		{
			TypingShiftsPhase = false;
		}

		protected override void Completed()
		{
			if (mEnt == null)
				return;

			MakeOffset();

			// The original entity is kept when Ctrl is held, so the offset is added as a copy.
			if (!UI.CtrlPressed)
				Dwg.Entities.Remove(mEnt);

			BHub.Selection = mClone;
			Dwg.Entities.Add(mClone);
			mEnt = mClone = null;
			mPLoops = null;
			KeyboardMode = false;
		}

		public override void Detach()
		{
			base.Detach();
			if (mEnt != null)
				mEnt.IsSelected = false;
		}

		protected override void DrawMore()
		{
			if (Phase == 1)
			{
				if (mClone is E2Pline)
				{
					var layer = Lux.Layer; Lux.Layer = ELayer.Construction;
					Lux.DrawPline(Pline.MakeLine(P0, P1));
					mPLoops?.ForEach(p => Lux.DrawPline(p));
					Lux.Layer = layer;
					Lux.DrawPline((mClone as E2Pline).Pline);
				}
				else if (mClone is E2Bendline)
				{
					var clone = mClone as E2Bendline;
					for (int i = 0; i < clone.Pts.Length; i += 2)
						Lux.Draw(EDraw.Line, new[] { clone.Pts[i], clone.Pts[i + 1] });
				}
			}
		}

		protected override void OnMouse(int phase, bool click)
		{
			if (phase == 0)
			{
				if (click)
				{
					mEnt = Snap.Entity;
					if (!(mEnt is E2Pline) && !(mEnt is E2Bendline))
					{
						mEnt = null;
						RejectClick = true;
						return;
					}
					mSeg = Snap.Segment.Value;
					mClone = BA.Clone(mEnt);
					BHub.Selection = mEnt;
				}
			}

			if (phase == 1)
			{
				double dist = mSeg.DistTo(P1, false);
				if (mSeg.IsCurved)
				{
					// The sign of the distance encodes the side of the segment. For an arc, the
					// distance is negated when the cursor's inside or outside position disagrees
					// with the arc direction. For a line, it is negated when the cursor is right
					// of A to B. The box shows the negated value, which MakeOffset negates back.
					if (mSeg.IsCCW ^ (mSeg.Center.DistTo(P1) < mSeg.Radius))
						dist = -dist;
				}
				else
				{
					if (!P1.LeftOf(mSeg.A, mSeg.B))
						dist = -dist;
				}
				Set(0, -dist, true);
			}
			MakeOffset();
		}

		protected internal override void PanelKeyPressed(System.Windows.Input.Key key)
		{
			if (key == System.Windows.Input.Key.Escape && mEnt != null)
				mEnt.IsSelected = false;
			base.PanelKeyPressed(key);
		}

		protected override void TypedIn(int box, double value)
		{
			if (Phase == 1)
				MakeOffset();
		}

		/// <summary>
		/// Appends s to the polyline, starting it where it meets prev's extension, taking the
		/// meeting point nearest prev.B. When the two never meet, prev.B is added and s starts at
		/// its own start, joined by a straight bridge.
		/// </summary>
		void ExtendAndAddSegment(Pline pline, Segment s, Segment prev)
		{
			Point2 pt;
			var isects = s.GetIntersections(prev, true, true, true);
			if (isects != null)
				pt = isects.MinBy(x => x.DistTo(prev.B));
			else
			{
				pline.Add(prev.B);
				pt = s.A;
			}

			if (s.IsCurved)
				pline.Add(pt, s.Center, s.IsCCW);
			else
				pline.Add(pt);
		}

		void MakeOffset()
		{
			if (mEnt == null)
				return;

			double dist = -Arg[0];
			if (mEnt is E2Pline)
			{
				var src = (mEnt as E2Pline).Pline;
				var pl = new Pline();
				var segs = src.Segs.ToArray();
				int nSegs = segs.Length;
				Segment? prev = null;

				// With Shift, only the picked segment is offset. Its neighbours are kept and
				// extended or trimmed to meet it.
				if (UI.ShiftPressed && !src.IsCircle)
				{
					if (src.IsClosed && !src.IsCircle)
						prev = segs[nSegs - 1];

					for (int i = 0; i < nSegs; i++)
					{
						var seg = segs[i];
						if (seg.EQ(mSeg))
						{
							var offSeg = seg.Offset(dist);
							if (prev != null)
								ExtendAndAddSegment(pl, offSeg, prev.Value);
							else
								pl.Add(offSeg);

							if (src.IsClosed || i < nSegs - 1)
							{
								var next = segs[(i + 1) % nSegs];
								ExtendAndAddSegment(pl, next, offSeg);
								prev = next;
							}
							else
								prev = offSeg;
							// Skips the following segment, because it was already added after the
							// offset segment.
							i++;
						}
						else
						{
							pl.Add(seg);
							prev = seg;
						}
					}
				}
				else
				{
					var offSegs = segs.Select(s => s.Offset(dist)).ToArray();
					// A closed loop joins its first segment to its last, so the last offset
					// segment serves as the first prev.
					if (src.IsClosed && !src.IsCircle)
						prev = offSegs[nSegs - 1];

					foreach (var offSeg in offSegs)
					{
						if (prev == null)
							pl.Add(offSeg);
						else
							ExtendAndAddSegment(pl, offSeg, prev.Value);
						prev = offSeg;
					}
				}

				if (src.IsOpen)
					pl.Add(prev.Value.B);
				pl.IsClosed = src.IsClosed;
				pl = pl.Cleanup(true, 0);
				// The cleaned offset can split into several loops. The loop nearest the cursor
				// becomes the preview, and all the loops are drawn on the construction layer.
				mPLoops = pl.CleanupLoops().ToArray();
				if (mPLoops.Length != 0)
					pl = mPLoops.MinBy(p => p.DistTo(P1));
				(mClone as E2Pline).Pline = pl;
			}

			if (mEnt is E2Bendline)
			{
				var bend = mEnt as E2Bendline;
				// Point pairs are treated as separate lines and offset one by one, so the bend
				// line's ends are not joined.
				var lines = new Segment[bend.Pts.Length / 2];
				for (int i = 0; i < lines.Length; i++)
					lines[i] = new Segment(bend.Pts[2 * i], bend.Pts[2 * i + 1]);

				(mClone as E2Bendline).Pts = lines.Select(s => s.Offset(dist)).SelectMany(s => new[] { s.A, s.B }).ToArray();
			}
		}
	}

	/// <summary>
	/// Mirrors the selection across the line from P0 to P1. Boxes 0 and 1 hold P0's coordinates and
	/// boxes 2 and 3 hold P1's.
	/// </summary>
	sealed class XfmMirror : XfmModifier
	{
		public XfmMirror(Drawing2 dwg) : base(dwg, EMode.Mirror, 2, 2535, 2537) { }

		protected override void OnMouse(int phase, bool click)
		{
			base.OnMouse(phase, click);
			switch (phase)
			{
				case 0:
					if (RejectClick)
						break;
					Set(0, P0, click);
					break;

				case 1:
					Set(2, P1, click);
					break;
			}
		}

		protected override void TypedIn(int box, double value)
		{
			base.TypedIn(box, value);
			switch (box)
			{
				case 0: P0 = Geo.P2(value, P0.Y); break;
				case 1: P0 = Geo.P2(P0.X, value); break;
				case 2: P1 = Geo.P2(value, P1.Y); break;
				case 3: P1 = Geo.P2(P1.X, value); break;
			}
		}

		protected override void DrawFeedback()
		{
			if (Phase == 1)
				Lux.DrawPline(Pline.MakeLine(P0, P1));
		}

		protected override Matrix2 GetXfm(int phase)
		{
			if (phase == 1)
				return Matrix2.Mirror(P0, P1);
			return null;
		}
	}

	/// <summary>
	/// Translates the selection by P1 minus P0. Typed components update the vector and recompute
	/// P1.
	/// </summary>
	sealed class XfmMove : XfmModifier
	{
		Vector2 mMove;

		public XfmMove(Drawing2 dwg) : base(dwg, EMode.Move, 2, 3570, 3572) { }

		protected override void OnMouse(int phase, bool click)
		{
			base.OnMouse(phase, click);
			if (phase == 1)
				Set(0, mMove = P1 - P0, click);
		}

		protected override void TypedIn(int box, double value)
		{
			switch (box)
			{
				case 0: mMove.X = value; break;
				case 1: mMove.Y = value; break;
			}
			P1 = P0 + mMove;
		}

		protected override void DrawFeedback()
		{
			if (Phase == 1)
				Lux.DrawPline(Pline.MakeLine(P0, P1));
		}

		protected override Matrix2 GetXfm(int phase)
		{
			if (phase == 1)
				return Matrix2.Translation(mMove);
			return null;
		}
	}

	/// <summary>
	/// Rotates the selection about P0 by the angle from the P0-P1 direction to the P0-P2 direction.
	/// </summary>
	sealed class XfmRotate : XfmModifier
	{
		double mAngle;

		public XfmRotate(Drawing2 dwg) : base(dwg, EMode.Rotate, 3, 3535, 3538)
		{
			SetInputType(2, EWidgetInput.Angle);
		}

		protected override void OnMouse(int phase, bool click)
		{
			base.OnMouse(phase, click);

			switch (phase)
			{
				case 0:
					Set(0, P0, click);
					break;

				case 2:
					// For example, with P0 at the origin, P1 at (1,0) and P2 at (0,1), the angle
					// is pi/2 minus 0, which is pi/2.
					Set(2, mAngle = P0.AngleTo(P2) - P0.AngleTo(P1), click);
					break;
			}
		}

		protected override void TypedIn(int box, double value)
		{
			base.TypedIn(box, value);
			switch (box)
			{
				case 0: P0 = Geo.P2(value, P0.Y); break;
				case 1: P0 = Geo.P2(P0.X, value); break;
				case 2: mAngle = value; break;
			}
		}

		protected override void DrawFeedback()
		{
			if (Phase == 1)
				Lux.DrawPline(Pline.MakeLine(P0, P1));
			else if (Phase == 2 && !P1.EQ(P2))
			{
				Lux.DrawPline(Pline.MakeLine(P0, P1));
				Lux.DrawPline(Pline.MakeLine(P0, P2));
			}
		}

		protected override Matrix2 GetXfm(int phase)
		{
			if (phase == 2)
				return Matrix2.Rotation(P0, mAngle);
			return null;
		}
	}
}
