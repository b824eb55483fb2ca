/*
 * Adds laser tooling by mouse to a part or sheet layout: cut paths, text markings and, on layouts,
 * sheet slice lines. An optional placement transform maps between screen and part coordinates.
 * GetUI builds one expander per mode, and each Start method ends the other modes and detaches
 * layout-glob widgets before installing a single Widget. OnDraw and OnMouseOverVM are forwarded to
 * that widget, and EndLaserTooling drops it. Cut-path snapping runs on geometry offset by
 * BeamDistance times the cut condition's kerf width. Changing either value rebuilds the active
 * widget's snapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux;

[Glob(Draw = true, Mouse = EMouse.LeftDown | EMouse.LeftUp | EMouse.RightDown | EMouse.LeftDoubleClick)]
internal class CutTechGlob : Glob
{
	/// <summary>
	/// Base for the interaction modes; the default members do nothing, so the marking widget
	/// ignores draws and offset changes.
	/// </summary>
	private abstract class Widget
	{
		protected readonly CutTechGlob Owner;

		protected Widget(CutTechGlob owner)
		{
			Owner = owner;
		}

		public virtual void OnDraw()
		{
		}

		public virtual void OnMouseOverVM(EMouse em)
		{
		}

		public virtual void UpdateSnaps(double offset)
		{
		}
	}

	private class DrawLaserMarkingWidget : Widget
	{
		public DrawLaserMarkingWidget(CutTechGlob owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Every mouse event is marked handled, but only right-click places text, at the mouse
		/// position mapped into part coordinates.
		/// </summary>
		public override void OnMouseOverVM(EMouse em)
		{
			GLMouse.Handled = true;
			if (em != EMouse.RightDown)
			{
				return;
			}
			Point2 pos2D = GLMouse.Pos2D;
			if (Owner.Pcmt != null)
			{
				pos2D *= Owner.Pcmt.InvXfm;
			}
			// The LaserText is tied to a new point entity at the origin, added to the drawing's
			// entity layer; the click position goes into Position instead.
			E2Point e2Point = new E2Point(Point2.Zero);
			e2Point.Layer = Owner.Tech.Dwg.GetStdLayer(Layer2.EUse.Entities, null);
			Owner.Tech.Dwg.Entities.Add(e2Point);
			Owner.Tech.Add(new LaserText(e2Point, Owner.Tech.Config)
			{
				FontHeight = Owner.MarkingHeight,
				Position = pos2D,
				Angle = Owner.MarkingAngle,
				Text = Owner.MarkingText
			});
			Undo.Mark(((object)(XString)6477).XL());
		}
	}

	private class DrawLasePathWidget : Widget
	{
		/// <summary>
		/// Points are collected here until doubleclick, then used to
		/// create a Pline
		/// </summary>
		private struct Pt
		{
			public Point2 Point;

			/// <summary>
			/// NaN when the snap supplies no tangent, which makes MakePline use the bisector of the
			/// neighbouring segments.
			/// </summary>
			public double TangentAng;

			public bool OnSheetEdge;

			public Pt(DwgSnap snap, IStepCollection tech)
			{
				Point = snap.SnapPt;
				TangentAng = double.NaN;
				// For midpoint, on and quadrant snaps, the tangent is the segment slope at the
				// point's lie parameter.
				if (snap.Segment.HasValue && (snap.Snap == ESnap.Midpoint || snap.Snap == ESnap.On || snap.Snap == ESnap.Quadrant))
				{
					Segment value = snap.Segment.Value;
					TangentAng = value.GetSlopeAt(snap.Segment.Value.GetLie(Point));
				}
				// For a corner snap on a pline, the tangent is the normal at the nearest node
				// turned by a quarter turn, then normalized.
				if (snap.Entity != null && snap.Segment.HasValue && snap.Entity is E2Pline { Pline: var pline } && snap.Snap == ESnap.Corner)
				{
					TangentAng = Geo.NormalizeAngle(pline.GetNormalAt((double)pline.GetClosestNode(Point)).Slope + Math.PI / 2.0);
				}
				// True only when the tech is a Layout and the point equals its nearest point on
				// the sheet outline; otherwise false.
				OnSheetEdge = (tech as Layout)?.SheetOutline.GetClosestPoint(Point).EQ(Point) ?? false;
			}
		}

		private DwgSnap mSnap;

		private double mOffset;

		/// <summary>
		/// The last entry is the live point that follows the mouse: LeftDown replaces it and
		/// right-click appends a new one.
		/// </summary>
		private List<Pt> mPts = new List<Pt>();

		public DrawLasePathWidget(CutTechGlob owner, double offset)
			: base(owner)
		{
			UpdateSnaps(offset);
		}

		public override void OnDraw()
		{
			if (!mPts.IsBlank())
			{
				Pline pline = MakePline();
				if (pline != null)
				{
					Lux.Layer = ELayer.TorchOn;
					if (Owner.Pcmt == null)
					{
						Lux.DrawPline(pline);
					}
					else
					{
						Lux.DrawPline(pline.Xformed(Owner.Pcmt.Xfm));
					}
				}
			}
			if (mSnap.Snap != 0)
			{
				if (Owner.Pcmt == null)
				{
					mSnap.Draw();
					return;
				}
				Lux.Layer = ELayer.Snap;
				Lux.DrawPointMarker(mSnap.SnapPt * Owner.Pcmt.Xfm, 12f);
			}
		}

		public override void OnMouseOverVM(EMouse em)
		{
			GLMouse.Handled = true;
			if (em == EMouse.RightDown)
			{
				// Shift+right-click removes the last point instead of adding one. Either way, the
				// snap reference becomes the new last point, or Nil when the list is empty.
				if (UI.ShiftPressed)
				{
					if (mPts.Count > 0)
					{
						mPts.RemoveAt(mPts.Count - 1);
						Owner.Redraw();
					}
				}
				else
				{
					mPts.Add(new Pt(mSnap, Owner.Tech));
					Owner.Redraw();
				}
				if (mPts.Count == 0)
				{
					mSnap.RefPoint = Point2.Nil;
				}
				else
				{
					mSnap.RefPoint = mPts[mPts.Count - 1].Point;
				}
			}
			else if (em == EMouse.LeftDown)
			{
				Point2 pt = GLMouse.Pos2D;
				if (Owner.Pcmt != null)
				{
					pt *= Owner.Pcmt.InvXfm;
				}
				mSnap.Compute(pt);
				if (mPts.Count == 0)
				{
					mPts.Add(new Pt(mSnap, Owner.Tech));
				}
				else
				{
					mPts[mPts.Count - 1] = new Pt(mSnap, Owner.Tech);
				}
				Owner.Redraw();
			}
			else if (em == EMouse.LeftDoubleClick && mPts.Count > 2)
			{
				mPts.RemoveAt(mPts.Count - 1);
				E2Pline e2Pline = new E2Pline(MakePline());
				e2Pline.Layer = Owner.Tech.Dwg.GetStdLayer(Layer2.EUse.Entities, null);
				Owner.Tech.Dwg.Entities.Add(e2Pline);
				Owner.Tech.Add(new PlineCut(e2Pline, Owner.Tech.Config)
				{
					CCId = Owner.mCCId,
					Pierce = mPierce,
					StartsOnSheetEdge = mPts[0].OnSheetEdge,
					EndsOnSheetEdge = mPts[mPts.Count - 1].OnSheetEdge
				});
				Undo.Mark(((object)(XString)6478).XL());
				mPts.Clear();
				Owner.Redraw();
				// Builds a fresh snapper, which discards the old reference point before the next
				// path starts.
				UpdateSnaps(mOffset);
			}
		}

		public override void UpdateSnaps(double offset)
		{
			// Closed plines are replaced by their offsets, with the sign flipped for outer
			// contours, and open plines are cloned unchanged. The helper reads the mOffset field
			// rather than the parameter, so mOffset must be assigned before it runs.
			Drawing2 CreateOffsetDwg(Drawing2 original)
			{
				Drawing2 result = new Drawing2();
				foreach (E2Pline e2Pline in original.E2Plines)
				{
					if (e2Pline.Pline.IsClosed)
					{
						foreach (Pline item in e2Pline.Pline.Offset(e2Pline.Pline.IsOuter ? (0.0 - mOffset) : mOffset))
						{
							result.Add(item);
						}
					}
					else
					{
						result.Add(e2Pline.Pline.Clone());
					}
				}
				return result;
			}
			mOffset = offset;
			// For composites, the own drawing (plus the sheet rectangle for a layout) is combined
			// with each part placement's offset drawing under its transform. Each distinct source
			// drawing is offset only once.
			if (Owner.Tech is ICompositeFlatTech composite)
			{
				Drawing2 drawing = CreateOffsetDwg(Owner.Tech.Dwg);
				if (composite is Layout layout)
				{
					drawing.Add(Pline.MakeRectangle(new Bound2(layout.SheetSize)));
				}
				CompositeDrawing compositeDrawing = new CompositeDrawing(drawing);
				Dictionary<Drawing2, Drawing2> dictionary = new Dictionary<Drawing2, Drawing2>();
				foreach (FlatArranger.Placement partPlacement in composite.PartPlacements)
				{
					if (!dictionary.TryGetValue(partPlacement.OriginalTech.Dwg, out var value))
					{
						dictionary[partPlacement.OriginalTech.Dwg] = (value = CreateOffsetDwg(partPlacement.OriginalTech.Dwg));
					}
					compositeDrawing.Add(value, partPlacement.Xfm);
				}
				mSnap = new DwgSnap(compositeDrawing);
			}
			else
			{
				mSnap = new DwgSnap(CreateOffsetDwg(Owner.Tech.Dwg));
			}
		}

		/// <summary>
		/// Creates a Pline according to the corner rounding radius of the
		/// cut condition.
		///
		/// All points are connected by lines, unless a non-zero rounding radius
		/// is specified, in which case a fillet arc of that radius is
		/// connected between the vertices.
		///
		/// For concave and convex corners, this should always maintain a
		/// tangential connection.  For 180-deg corners, we will use the tangent
		/// that existed between the points with which they were snapped.  If
		/// this is unavailable, we will use a normal that bisects.
		/// </summary>
		private Pline MakePline()
		{
			// The first and last points always stay plain vertices. With fewer than two points
			// there is nothing to draw, so null is returned.
			if (mPts.Count < 2)
			{
				return null;
			}
			if (mPts.Count == 2 || Owner.RoundingRadius.IsZero())
			{
				return new Pline(from a in mPts
					select a.Point);
			}
			double roundingRadius = Owner.RoundingRadius;
			Pline pline = new Pline();
			pline.Add(mPts[0].Point);
			for (int i = 1; i < mPts.Count - 1; i++)
			{
				Point2 point = mPts[i - 1].Point;
				Point2 point2 = mPts[i].Point;
				Point2 point3 = mPts[i + 1].Point;
				double tangentAng = mPts[i].TangentAng;
				Vector2 vector = Vector2.Zero;
				if (tangentAng.IsNaN())
				{
					// Sum of unit vectors toward both neighbours; it is zero when the points run
					// straight through, and such a vertex is then skipped.
					vector = (point - point2).Normalized() + (point3 - point2).Normalized();
				}
				else
				{
					// Perpendicular to the snapped tangent, flipped when needed so it points to
					// the previous point's side.
					vector = Vector2.UnitVec(tangentAng + Math.PI / 2.0);
					if (vector.Dot(point - point2) < 0.0)
					{
						vector = vector.Rotated(Math.PI);
					}
				}
				if (!vector.IsZero)
				{
					// The fillet centre lies one radius from the corner along the chosen
					// direction.
					Point2 value = point2 + vector.Normalized() * roundingRadius;
					// Side returning -1 marks a clockwise turn, and the arc is added with the
					// opposite flag.
					bool clocky = point3.Side(point, point2) == -1;
					double num = point.DistTo(value);
					double num2 = point3.DistTo(value);
					// Each tangent point lies sqrt(d²−r²) from its neighbour, turned by asin(r/d)
					// off the line to the centre. For d=10 and r=6 that is 8 units at about 0.6435
					// rad. If either distance is not larger than r, the bare corner is used.
					if (roundingRadius < num && roundingRadius < num2)
					{
						double value2 = Math.Asin(roundingRadius / num);
						double value3 = Math.Asin(roundingRadius / num2);
						Point2 p = point.RadialMove(Math.Sqrt(num * num - roundingRadius * roundingRadius), point.AngleTo(value) + (clocky ? value2 : (0.0 - value2)));
						Point2 p2 = point3.RadialMove(Math.Sqrt(num2 * num2 - roundingRadius * roundingRadius), point3.AngleTo(value) + (clocky ? (0.0 - value3) : value3));
						pline.Add(p, value, !clocky).Add(p2);
					}
					else
					{
						pline.Add(point2);
					}
				}
			}
			Pline pline2 = pline;
			List<Pt> list = mPts;
			pline2.Add(list[list.Count - 1].Point);
			return pline;
		}
	}

	private class DrawSheetCutPathWidget : Widget
	{
		private DwgSnap mSnap;

		private Layout mLayout;

		private Point2 mPtStart = Point2.Nil;

		public DrawSheetCutPathWidget(CutTechGlob owner)
			: base(owner)
		{
			// The 'as' cast yields null for non-layouts, and UpdateSnaps reads mLayout.SheetSize,
			// so this widget must only be created for a Layout.
			mLayout = Owner.Tech as Layout;
			UpdateSnaps(0.0);
		}

		public override void OnDraw()
		{
			if (!mPtStart.IsNil)
			{
				Pline pline = MakePline();
				if (pline != null)
				{
					Lux.Layer = ELayer.TorchOn;
					Lux.DrawPline(pline);
				}
			}
			if (mSnap.Snap != 0)
			{
				mSnap.Draw();
			}
		}

		public override void OnMouseOverVM(EMouse em)
		{
			GLMouse.Handled = true;
			// The first right-click fixes the start. The second adds a slice line from the start
			// toward the current snap, then resets to Nil.
			if (em == EMouse.RightDown)
			{
				if (mPtStart.IsNil)
				{
					mPtStart = mSnap.SnapPt;
				}
				else
				{
					mLayout.AddSliceLine(mPtStart, mPtStart.AngleTo(mSnap.SnapPt), -1);
					Undo.Mark(((object)(XString)2667).XL());
					mPtStart = Point2.Nil;
				}
				mSnap.RefPoint = mPtStart;
			}
			else if (em == EMouse.LeftDown)
			{
				mSnap.Compute(GLMouse.Pos2D);
			}
			Owner.Redraw();
		}

		/// <summary>
		/// Snaps only to the sheet rectangle, ignores the offset, and uses unmapped screen
		/// coordinates.
		/// </summary>
		public override void UpdateSnaps(double offset)
		{
			Drawing2 drawing2 = new Drawing2();
			drawing2.Add(Pline.MakeRectangle(new Bound2(mLayout.SheetSize)));
			mSnap = new DwgSnap(drawing2);
		}

		private Pline MakePline()
		{
			if (mPtStart.IsNil)
			{
				return null;
			}
			return Pline.MakeLine(mPtStart, mSnap.SnapPt);
		}
	}

	private int mCCId;

	/// <summary>
	/// Static, so the beam distance is shared by every instance and kept between uses of the glob,
	/// as is mPierce.
	/// </summary>
	private static double sBeamOffset = 1.25;

	public readonly IStepCollection Tech;

	public readonly FlatArranger.Placement Pcmt;

	private GExpander mInsertContourBtn;

	private GExpander mInsertMarkBtn;

	private GExpander mInsertSheetCutBtn;

	private GEndExpander mEndContourBtn;

	private GEndExpander mEndMarkingBtn;

	private GEndExpander mEndSheetCutBtn;

	private Widget mWidget;

	private static EPierce mPierce = EPierce.POINT;

	protected float MarkingHeight { get; set; } = 5f;


	protected string MarkingText { get; set; } = "Sample";


	public CutTechGlob(IStepCollection tech)
		: base(tech)
	{
		Tech = tech;
		// Defaults to the first contour cut condition; First throws if there is none.
		mCCId = tech.Config.LaserPage.GetCCs(ECut.CONTOUR).First().Id;
	}

	public CutTechGlob(IStepCollection tech, FlatArranger.Placement pcmt)
		: this(tech)
	{
		Pcmt = pcmt;
	}

	/// <summary>
	/// For example, 1.25 × kerf 0.2 = 0.25 units.
	/// </summary>
	public double ActualOffset => BeamDistance * Tech.Config.LaserPage.GetCC(mCCId).KerfWidth;

	public double BeamDistance
	{
		get
		{
			return sBeamOffset;
		}
		set
		{
			// Only a change beyond EQ's tolerance rebuilds the snaps.
			if (!sBeamOffset.EQ(value))
			{
				sBeamOffset = value;
				mWidget?.UpdateSnaps(ActualOffset);
			}
		}
	}

	protected int CutCondition
	{
		get
		{
			// The index is counted among conditions of kind Cut only, and is -1 if mCCId is not
			// among them; the setter maps an index back the same way.
			return Tech.Config.LaserPage.Conds.Where((LaserCondition a) => a.Kind == LaserCondition.EKind.Cut).ToList().FindIndex((LaserCondition a) => a.Id == mCCId);
		}
		set
		{
			int id = Tech.Config.LaserPage.Conds.Where((LaserCondition a) => a.Kind == LaserCondition.EKind.Cut).ElementAt(value)
				.Id;
			if (mCCId != id)
			{
				mCCId = id;
				mWidget?.UpdateSnaps(ActualOffset);
			}
		}
	}

	protected string[] CutConditions => Tech.Config.LaserPage.XLatedCutConditionNames;

	protected EPierce[] Pierces => Tech.Config.Machine.Cut.Pierces;

	protected int PierceType
	{
		get
		{
			return Pierces.IndexOf(mPierce);
		}
		set
		{
			mPierce = Pierces[value];
		}
	}

	protected string[] PierceTypes => Pierces.Select((EPierce a) => a.XL()).ToArray();

	protected double RoundingRadius
	{
		get
		{
			LaserCondition cC = Tech.Config.LaserPage.GetCC(mCCId);
			// Uses the minimum of the corner rounding range from the condition's CAM settings.
			return new LaserCAMSettings(new SheafHolder("", cC.SHDict, cC.Owner)).CornerRoundingRadius.Min;
		}
	}

	protected double MarkingAngle { get; set; }

	internal void DetachWidgets()
	{
		// Closes an open contour or marking mode by running its Done button.
		if (mInsertContourBtn.IsExpanded)
		{
			mEndContourBtn.Execute();
		}
		if (mInsertMarkBtn.IsExpanded)
		{
			mEndMarkingBtn.Execute();
		}
	}

	public override void GetUI(List<GElement> set)
	{
		// The part header is left out for composite techs.
		if (!(Tech is ICompositeFlatTech))
		{
			set.Add(new GHeader(EGTag.PartTooling));
		}
		if (Tech is Layout)
		{
			set.Add(mInsertSheetCutBtn = new GExpander(EGTag.InsertSheetCut, StartSheetCutContour)
			{
				ButtonLook = true
			});
			set.Add(mEndSheetCutBtn = new GEndExpander(EGTag.Done, EndLaserTooling, mInsertSheetCutBtn));
		}
		set.Add(mInsertContourBtn = new GExpander(EGTag.InsertLaserCut, StartLaserContour)
		{
			ButtonLook = true
		});
		set.Add(new GChoices(EGTag.PierceType, this, "PierceType", "PierceTypes"));
		set.Add(new GChoices(EGTag.CutCondition, this, "CutCondition", "CutConditions"));
		// Bound by property name to BeamDistance, so edits rebuild the active widget's snaps.
		set.Add(new GTextBox(EGTag.DistFromContour, this, "BeamDistance", -100.0, 100.0, 0.05)
		{
			ToolTip = ((object)(XString)6326).XL()
		});
		set.Add(mEndContourBtn = new GEndExpander(EGTag.Done, EndLaserTooling, mInsertContourBtn));
		set.Add(mInsertMarkBtn = new GExpander(EGTag.InsertLaserMark, StartLaserMarking)
		{
			ButtonLook = true
		});
		set.Add(new GTextBox(EGTag.Text, this, "MarkingText")
		{
			NarrowEdit = true
		});
		set.Add(new GTextBox(EGTag.Angle, this, "MarkingAngle", -Math.PI * 2.0, Math.PI * 2.0, 5.0));
		set.Add(new GTextBox(EGTag.Height, this, "MarkingHeight", 2.0, 999.0, 1.0));
		set.Add(mEndMarkingBtn = new GEndExpander(EGTag.Done, EndLaserTooling, mInsertMarkBtn));
	}

	public override void OnDraw()
	{
		mWidget?.OnDraw();
	}

	public override void OnMouseOverVM(EMouse em)
	{
		mWidget?.OnMouseOverVM(em);
	}

	private void DetachLayWidgets()
	{
		// Reaches every LayoutGlob held in the current gang's ConcatGlobs.
		Glob.CurrentGang.OfType<ConcatGlob>().SelectMany((ConcatGlob b) => b.Globs)
			.OfType<LayoutGlob>()
			.ForEach(delegate(LayoutGlob a)
			{
				a.DetachWidgets();
			});
	}

	private void StartSheetCutContour()
	{
		// Each Start method closes the other modes first, so only one widget is active. The
		// sheet-cut Done button exists only for layouts, hence the null-conditional calls
		// elsewhere.
		mEndMarkingBtn.Execute();
		mEndContourBtn.Execute();
		DetachLayWidgets();
		mWidget = new DrawSheetCutPathWidget(this);
		GlobHost.ShowPrompt(((object)(XString)2668).XL());
	}

	private void StartLaserContour()
	{
		mEndMarkingBtn.Execute();
		mEndSheetCutBtn?.Execute();
		DetachLayWidgets();
		mWidget = new DrawLasePathWidget(this, ActualOffset);
		GlobHost.ShowPrompt(((object)(XString)6325).XL());
	}

	private void StartLaserMarking()
	{
		mEndContourBtn.Execute();
		mEndSheetCutBtn?.Execute();
		DetachLayWidgets();
		mWidget = new DrawLaserMarkingWidget(this);
		GlobHost.ShowPrompt(((object)(XString)9032).XL());
	}

	private void EndLaserTooling()
	{
		// With no widget, draws and mouse events forwarded from this glob do nothing.
		mWidget = null;
		GlobHost.ShowPrompt(null);
	}
}
