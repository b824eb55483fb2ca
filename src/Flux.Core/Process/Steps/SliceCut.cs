/*
 * Provides selection handles for slicing. SliceCutGlob edits one slice segment: its cut condition,
 * pierce type and distances. Sheet-edge fields are enabled only when an end lies on the sheet
 * edge, and part fields only when an end does not. It can step between sibling segments.
 * SliceLineGlob shows a slice line's segments and sets its position. When the mouse is within
 * reach of the line, a left press starts a SliceLineDragger. The dragger moves the line inside its
 * slicing bound, then calls back and marks undo on finish.
 */
namespace Flux;


[Glob(Draw = true)]
class SliceCutGlob: CutStepGlob
{
   private readonly SliceCut mCut;
   private readonly List<Point2> mPtFeedback = [];


   #region Constructor

   public SliceCutGlob(SliceCut sc, IStepCollection tech, FlatArranger.Placement pcmt):
      base(sc, tech, pcmt)
   {
      mCut = sc;
   }

   public SliceCutGlob(SliceCutVM scvm):
      this(scvm.Cut, scvm.Tech, scvm.TechPcmt)
   {}
   #endregion
   //----------------------------------------------------------------------------
   public override void GetUI(List<GElement> set)
   {
      set.Add(new GHeader(EGTag.SliceCut));
      AddButtons(set);

      set.Add(new GChoices(EGTag.CutCondition, this, "CutCondition", "CutConditions") { ToolTip = EStr.DoNotSpecifyCCAtSheetEdgeBecauseItIsIgnored });
      set.Add(new GChoices(EGTag.PierceType, this, "PierceType", "PierceTypes"));

      SkeletonSettings conds = new(mCut);
      // bsheet is true when either end touches the sheet edge, and bpart when either end does not.
      // Example: a cut that starts on the edge and ends at a part has both set.
      bool             bsheet = mCut.StartsOnSheetEdge || mCut.EndsOnSheetEdge;
      bool             bpart  = !mCut.StartsOnSheetEdge || !mCut.EndsOnSheetEdge;
      set.Add(new GTextBox(EGTag.SliceMeasureDist,   conds, "SliceMeasureDist",   1, 999, 1) { Disabled = !bsheet, ToolTip = EStr.DistanceFromPlineStartForSheetMeasurePoint });
      set.Add(new GTextBox(EGTag.SliceOvertravel,    conds, "SliceOvertravel",    1, 999, 1) { Disabled = !bsheet, ToolTip = EStr.SliceOvertravelTT });
      set.Add(new GTextBox(EGTag.SliceJointGapSheet, conds, "SliceJointGapSheet", 0, 99,  0.1) { Disabled = !bsheet, ToolTip = EStr.SliceJointGapSheetTT });
      set.Add(new GTextBox(EGTag.SliceJointGapPart,  conds, "SliceJointGapPart",  0, 99,  0.1) { Disabled = !bpart, ToolTip = EStr.SliceJointGapPartTT });
      set.Add(new GTextBox(EGTag.SliceAppLength,     conds, "SlicePierceDistFromPart", 0.0, 999.0, 1.0) { Disabled = !bpart, ToolTip = EStr.DistanceFromPierce });
      if (bpart)
      {
         set.Add(new GNavigate(GNavigate.EDir.Up,   EGTag.SliceLine, mCut.Owner) { ToolTip = EStr.SliceLine2 });
         // Prev and Next swap direction for a reversed cut.
         set.Add(new GNavigate(GNavigate.EDir.Prev, EGTag.Prev, () => NavigateToNext(mCut.Reversed ? 1 : -1)) { ToolTip = EStr.PreviousTT });
         set.Add(new GNavigate(GNavigate.EDir.Next, EGTag.Next, () => NavigateToNext(mCut.Reversed ? - 1 : 1)) { ToolTip = EStr.NextTT });
      }
   }

   public override void GetTips(List<GElement> set)
   {
      set.Add(new GHeader(EGTag.SliceCut));
      GInfo.Multiple(set,
                     EGTag.PierceType, mCut.Pierce,
                     EGTag.CutCondition,mCut.CC.Name);
      set.Add(new GSeparator());

      SkeletonSettings conds = new(mCut);
      bool             bsheet = mCut.StartsOnSheetEdge || mCut.EndsOnSheetEdge;
      bool             bpart  = !mCut.StartsOnSheetEdge || !mCut.EndsOnSheetEdge;
      if (bsheet)
         GInfo.Multiple(set,
                        EGTag.SliceMeasureDist,   conds.SliceMeasureDist,
                        EGTag.SliceOvertravel,    conds.SliceOvertravel,
                        EGTag.SliceJointGapSheet, conds.SliceJointGapSheet);
      if (bpart)
         GInfo.Multiple(set, EGTag.SliceJointGapPart, conds.SliceJointGapPart, EGTag.SliceAppLength, conds.SlicePierceDistFromPart);
   }


   //----------------------------------------------------------------------------
   public override void OnDraw()
   {
      // mPtFeedback holds measure points shown while the mouse is over the measure distance field.
      if (!mPtFeedback.IsBlank())
      {
         Lux.Layer = ELayer.UISel;
         foreach (Point2 a in mPtFeedback)
            Lux.DrawPointMarker(a, 16, float.MaxValue, EPointMarker2D.PlusInTar);
      }
   }
 
   public override void OnMouseOverGElem(GElement elem)
   {
      EGTag tag = elem.Tag;

      switch(tag)
      {
         case EGTag.SliceMeasureDist:
               // Hovering over the measure distance field shows that cut's measure points as
               // markers.
               mPtFeedback.AddRange(mCut.MeasurePoints);
               Redraw();
            break;
         default:
            // Any other element clears the markers, and redraws only if there were some to clear.
            if (!mPtFeedback.IsBlank())
            {
               mPtFeedback.Clear();
               Redraw();
            }

            break;
      }
   }
 
   /// <summary>
   ///   for binding
   /// </summary>
   private int CutCondition
   {
      get => mCut.Config.LaserPage.Conds.IndexOf(mCut.CC);

      set => mCut.CCId = mCut.Config.LaserPage.Conds[value].Id;
   }

   private string[] CutConditions => mCut.Config.LaserPage.XLatedCutConditionNames;
 
   private void NavigateToNext(int direction)
   {
      List<SliceCut> siblings = mCut.Owner.SegmentTooling.ToList();
      // With fewer than two siblings, or when this cut is not among them, nothing is selected.
      if (siblings.Count < 2)
         return;

      int idx = siblings.IndexOf(mCut);
      if (idx == -1)
         return;

      // Adding Count keeps the index non-negative before the modulo. Example: 3 siblings, index 0,
      // direction -1 gives (0-1+3)%3 = 2.
      int j = (idx + direction + siblings.Count) % siblings.Count;
      BHub.Selection = new CutStepInstance(siblings[j], mTech, mTechPcmt);
   }

   /// <summary>
   ///   for binding
   /// </summary>
   private int    PierceType
   {
      // The pierce type binding is an index into Pierces. PierceTypes gives the translated name
      // for each entry in the same order.
      get => Pierces.IndexOf(mCut.Pierce);

      set => mCut.Pierce = Pierces[value];
   }

   private string[] PierceTypes => Pierces.Select(a => a.XL()).ToArray();
}

[Glob(Draw = true, Mouse = EMouse.Over | EMouse.Left)]
class SliceLineGlob: Glob
{
   private readonly SheetSliceAdapter.SliceLine mSliceLine;
   private Point2                          mPtFeedback = Point2.Nil;

   public SliceLineGlob(SheetSliceAdapter.SliceLine cut):
      base(cut)
   {
      mSliceLine = cut;
   }

   public double Position
   {
      // At angle zero the position is the line's Y coordinate, otherwise its X coordinate. The
      // setter changes only that coordinate.
      get => mSliceLine.Angle.IsZero() ? mSliceLine.Pt.Y : mSliceLine.Pt.X;
      set
      {
         mSliceLine.Pt = mSliceLine.Angle.IsZero() ? new Point2(mSliceLine.Pt.X, value)
                                                   : new Point2(value, mSliceLine.Pt.Y);
         Redraw();
      }
   }

   public override void GetUI(List<GElement> set)
   {
      set.Add(new GHeader(EGTag.SliceLine));
      set.Add(new GButton(EGTag.FlipSliceLine, mSliceLine.FlipDirection) {ToolTip = EStr.FlipSliceLineTT});
      set.Add(new GButton(EGTag.Delete, Supress));
      set.Add(new GTextBox(EGTag.SliceLinePosition, this, "Position", 0, mSliceLine.Layout.Bound.XMax, 10));
      set.Add(new GNavigate(GNavigate.EDir.Down, EGTag.Segments, SelectSegments) { ToolTip = EStr.SliceLine1});
   }

   public override void OnDraw()
   {
       if (mSliceLine.HasSegments)
       {
         Lux.Layer = ELayer.UISelTarget;
         foreach (Pline a in mSliceLine.Segments)
            Lux.DrawPline(a);

         if (!mPtFeedback.IsNil)
         {
            Lux.Layer = ELayer.PlugIn2;
            // The marker frame is built at the snapped point with axes one unit along the line's
            // perpendicular. Its size of 2/PixelsPerMM keeps it at about two pixels on screen.
            Lux.DrawMarker(EMarker2D.Zero,
                           new CoordSystem(mPtFeedback.ToPoint3(), mPtFeedback.RadialMove(1, mSliceLine.Angle + MathExtensions.HALF_π).ToPoint3(), mPtFeedback.RadialMove(1, mSliceLine.Angle + MathExtensions.HALF_π).ToPoint3()),
                           2 / Lux.UIScene.PixelsPerMM);
         }
      }
   }


   public override void OnMouseOverVM(EMouse em)
   {
      /// this dragging is misleading when slicing is done
      if (mSliceLine.IsFinalCut)
         return;

      if (mSliceLine.HasSegments)
      {
         Point2 ptMouse = GLMouse.Pos2D;
         Point2 ptOrg   = mSliceLine.Start;
         Point2 ptEnd   = mSliceLine.End;

         // The squared distance limit of 100 means the mouse must be within 10 units of the line.
         // Within that, feedback snaps onto the line; otherwise feedback is cleared.
         mPtFeedback = ptMouse.DistToLineSq(ptOrg, ptEnd) <= 100 ? ptMouse.SnapToLine(ptOrg, ptEnd) : Point2.Nil;
         // A left press near the line starts the dragger with Refresh as its finish callback and
         // marks the mouse event handled.
         if (em == EMouse.Left && !mPtFeedback.IsNil)
         {
            new SliceLineDragger(mSliceLine, Refresh);
            GLMouse.Handled = true;
         }
      }

      Redraw();
   }

   private void Supress()
   {
      mSliceLine.Supressed = true;
      // Suppressing a line also clears the selection through a posted call.
      BHub.PostClearSelection();
   }

   private void SelectSegments()
   {
      // The line's first segment is selected with a null placement. If there are no segments,
      // nothing changes.
      SliceCut cut = mSliceLine.SegmentTooling.FirstOrDefault();
      if (cut != null)
         BHub.Selection = new CutStepInstance(cut, mSliceLine.Layout, null);
   }
}
   
[DragOp(Draw = true)]
internal class SliceLineDragger : DragOperation2D
{
   private readonly SheetSliceAdapter.SliceLine mSliceLine;
   private readonly Action               mFinished;

   public SliceLineDragger(SheetSliceAdapter.SliceLine sliceline, Action finished)
   {
      mSliceLine = sliceline;
      mFinished  = finished;
   }

   protected override void Action(EAct act)
   {
      if (act == EAct.Move)
      {
         Bound2 b  = mSliceLine.SlicingBound;
         // Each coordinate is clamped into the slicing bound. Example: bound X 0 to 3000 with the
         // mouse at X 3100 gives X 3000.
         mSliceLine.Pt = new(Pt.X.Clamp(b.XMin, b.XMax), 
                             Pt.Y.Clamp(b.YMin, b.YMax));
      }
      else if (act == EAct.Finish)
      {
         // The callback runs before the undo mark. Start and Cancel are not handled here.
         mFinished();
         Undo.Mark(6474.XL());
      }
   }

   public override void OnDraw()
   {
   }
}
