/*
 * Two corner modifiers build the replacement path for the polyline corner nearest the pick: a
 * straight chamfer, or a rectangular step. Each reads the picked entity, segment index and Lie
 * position from its base. GetDetour returns the new piece, or null when the corner can't be cut,
 * and GetDiscardPoint reports a point on the part being replaced. Static fields seed the input
 * boxes and are written back in Completed, so the next use starts from the last sizes.
 */
using System;

namespace Flux
{
	internal sealed class ChamferMaker : CornerModifier
	{
		/// <summary>
		/// Arg[0] is the length cut from the picked segment and Arg[1] the length cut from its
		/// neighbour.
		/// </summary>
		private static double L1 = AnInch;
		private static double L2 = AnInch;
		private static double Ang = Math.PI * 0.25;

		/// <summary>
		/// The two most recently edited boxes, 1-based with 0 meaning no edit yet; TypedIn uses
		/// them to choose which value to derive from the other two.
		/// </summary>
		private int mnLastModifiedIndex;
		private int mnLastModifiedIdx2;
		private Point2 mPtDiscard;

		//--------------------------------------------------|

		public ChamferMaker(Drawing2 dwg) : base(dwg, EMode.Chamfer, 1, 2521, 2522)
		{
			//...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:
			SetInputType(2, EWidgetInput.Angle);

			Arg[0] = L1;
			Arg[1] = L2;
			Arg[2] = Ang;
		}

		//--------------------------------------------------|

		protected override void Completed()
		{
			base.Completed();

			L1 = Arg[0];
			L2 = Arg[1];
			Ang = Arg[2];
		}

		protected override void TypedIn(int box, double value)
		{
			// Box becomes 1-based so that 0 can stand for no earlier edit in the scenario number.
			++box;
			var l1 = Arg[0];
			var l2 = Arg[1];
			var ang = Arg[2];
			var tan = Math.Tan(ang);

			// The tens digit is the other recent edit and the units digit is the box just typed.
			// For example, typing box 1 right after box 2 gives 21: both lengths are known, so the
			// angle becomes Atan2(l1, l2), which is π/4 for equal legs.
			int scenario = (mnLastModifiedIndex == box ? mnLastModifiedIdx2 : mnLastModifiedIndex) * 10 + box;
			switch (scenario)
			{
				default: break;

				case 1:
				case 2:
				case 11:
				case 12:
				case 21:
				case 22:
					if (!l1.IsZero() || !l2.IsZero()) Set(2, Math.Atan2(l1, l2), true);
					break;

				// Angle and first length are known, so the second length is l1 / tan; this is
				// skipped for a zero tangent, which would divide by zero.
				case 3: case 13: case 31: { if (!tan.IsZero()) Set(1, l1 / tan, true); break; }
				case 23: case 32: case 33: { Set(0, l2 * tan, true); break; }
			}

			// Only a change of box shifts the history, so retyping the same box keeps the other
			// remembered edit.
			if (mnLastModifiedIndex != box)
			{
				mnLastModifiedIdx2 = mnLastModifiedIndex;
				mnLastModifiedIndex = box;
			}
		}

		protected override Pline? GetDetour()
		{
			if (mEP == null)
				return null;

			var l1 = Math.Abs(Arg[0]);
			var l2 = Math.Abs(Arg[1]);

			if (l1.IsZero() || l2.IsZero()) return null;

			var plOrig = mEP.Pline;
			int c = plOrig.Count;
			// Below halfway along the segment the corner at its start A is cut; otherwise the
			// corner at its end B is cut.
			bool start = Lie < 0.5;

			//No corner at the ends of an open pline
			if (plOrig.IsOpen)
			{
				if (start ? mIdx == 0 : mIdx == c - 1)
					return null;
			}
			var seg = plOrig[mIdx];
			// Both segments must be straight and longer than their cut by more than 1e-6, so the
			// chamfer never swallows a whole segment.
			if (seg.IsCurved || seg.Length - l1 < 1e-6)
				return null;

			// This is the previous segment for the start corner and the next one for the end
			// corner; adding c keeps the index non-negative when mIdx is 0.
			var seg2 = plOrig[(start ? mIdx - 1 + c : mIdx + 1) % c];
			if (seg2.IsCurved || seg2.Length - l2 < 1e-6)
				return null;

			//Chamfer detour
			mPtDiscard = start ? seg.A : seg.B;
			// The points follow the pline's direction. For the start corner, a lies l2 before the
			// end of the previous segment and b lies l1 into the picked one; l1 = 2 on a segment
			// of length 10 gives GetPointAt(0.2).
			Point2 a = start
				? seg2.GetPointAt(1 - l2 / seg2.Length)
				: seg.GetPointAt(1 - l1 / seg.Length);

			Point2 b = start
				? seg.GetPointAt(l1 / seg.Length)
				: seg2.GetPointAt(l2 / seg2.Length);

			return Pline.MakeLine(a, b);
		}

		protected override Point2 GetDiscardPoint() => mPtDiscard;
	}

	//-------------------------------------------------------|

	internal sealed class CornerStepMaker : CornerModifier
	{
		private static double L1 = AnInch;
		private static double L2 = AnInch;

		/// <summary>
		/// Either 0 or π, this decides which side of the picked segment the step is built on; NaN
		/// makes GetDetour recompute it from the mouse.
		/// </summary>
		private double mOffsetM2;
		private Point2 mDiscardPt;

		//--------------------------------------------------|

		public CornerStepMaker(Drawing2 dwg) : base(dwg, EMode.CornerStep, 1, 3528, 3529)
		{
			Arg[0] = L1;
			Arg[1] = L2;
		}

		//--------------------------------------------------|

		protected override void Completed()
		{
			// A zero leg takes the other leg's value, so the base completes a step with both legs
			// set.
			if (Arg[0] == 0) Set(0, Arg[1], true);
			if (Arg[1] == 0) Set(1, Arg[0], true);

			base.Completed();

			Set(0, L1 = Arg[0], true);
			Set(1, L2 = Arg[1], true);
		}

		protected override void OnMouse(int phase, bool click)
		{
			base.OnMouse(phase, click);
			// Reset on every mouse event so the step side follows the latest mouse position.
			mOffsetM2 = double.NaN;
		}

		protected override Pline? GetDetour()
		{
			if (mEP == null) return null;

			var plOrig = mEP.Pline;
			int c = plOrig.Count;
			var seg = plOrig[mIdx];
			if (seg.IsCurved) return null;

			bool start = Lie < 0.5;
			if (plOrig.IsOpen)
			{
				if (start ? mIdx == 0 : mIdx == c - 1)
					return null;
			}

			var seg2 = start
				? plOrig[(mIdx - 1 + c) % c]
				: plOrig[(mIdx + 1) % c];
			if (seg2.IsCurved) return null;

			var l1 = Arg[0] = Math.Abs(Arg[0]);
			var l2 = Arg[1] = Math.Abs(Arg[1]);
			if (l1 > seg.Length + 1e-6) return null;

			Point2 corner = start ? seg.A : seg.B;
			double slope = seg.Slope;
			// Slope now points from the corner into the picked segment, so p1 lies l1 along it.
			if (!start) slope += Math.PI;
			Point2 p1 = corner.RadialMove(l1, slope);

			//Step goes to the side of the mouse
			if (mOffsetM2.IsNaN())
			{
				Point2 far = start ? seg2.A : seg2.B;
				// A mouse on the other side of the segment's line from the neighbour's far end
				// turns the step outward by π.
				mOffsetM2 = GLMouse.Pos2D.Side(seg.A, seg.B) != far.Side(seg.A, seg.B) ? Math.PI : 0;
			}

			if (mOffsetM2 == 0 && l2 > seg2.Length + 1e-6) return null;

			double slope2 = seg2.Slope + mOffsetM2;
			if (start) slope2 += Math.PI;

			// With offset 0, p2 is p1 moved l2 along the neighbour's direction away from the
			// corner; with π it moves the opposite way. p3 then comes back by l1, and a zero
			// distance from p1 to the line p2-p3 yields no step.
			Point2 p2 = p1.RadialMove(l2, slope2);
			Point2 p3 = p2.RadialMove(l1, Math.PI + slope);
			if (p1.DistToLine(p2, p3).IsZero()) return null;

			var res = new Pline();

			bool atEnd = plOrig.IsOpen && (start ? mIdx == c - 1 : mIdx == 0);
			// p1 is dropped when the segment past the picked one already runs through p2, unless
			// that segment lies off the end of an open pline.
			if (atEnd || !(start ? plOrig[(mIdx + 1) % c] : plOrig[(mIdx - 1 + c) % c]).DistTo(p2, false).IsZero())
				res.Add(p1);

			res.Add(p2);

			bool nearEnd = plOrig.IsOpen && (start ? mIdx < 2 : mIdx > c - 3);
			// p3 is dropped in the same way for the segment beyond the neighbour; near the ends of
			// an open pline that segment may not exist, so p3 is kept.
			if (nearEnd || !(start ? plOrig[(mIdx - 2 + c) % c] : plOrig[(mIdx + 2) % c]).DistTo(p2, false).IsZero())
				res.Add(p3);

			// An outward step leaves p3 off the neighbour, so the path returns to the old corner.
			if (!seg2.DistTo(p3, false).IsZero())
				res.Add(corner);

			if (res.Count == 0) return null;

			// The midpoint of p1 and the corner lies on the stretch of the picked segment that the
			// step replaces.
			mDiscardPt = p1.Midpoint(corner);
			return res;
		}

		protected override Point2 GetDiscardPoint() => mDiscardPt;
	}
}
