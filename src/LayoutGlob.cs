/*
 * Builds the side panel for one layout and runs two mutually exclusive on-screen editing modes:
 * dragging the sheet size, and picking measure points. The active mode lives in mWidget, and
 * OnDraw and OnMouseOverVM forward to it. Starting either mode first closes the other mode's
 * expander and detaches CutTechGlob widgets in the current gang. Sheet size edits, whether typed
 * or dragged, go through SheetWidth and SheetHeight. Those setters realign the contents, reset the
 * cached minimum bound, redraw and re-zoom.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using P = Flux;

namespace Flux
{
  [Glob(Draw = true, Mouse = P.EMouse.Move | P.EMouse.Wheel | P.EMouse.Up | P.EMouse.Down | P.EMouse.DragEnd)]
  class LayoutGlob : Glob
  {
    #region Fields

    private Layout mLay;
    private GExpander mSheetResizeBtn;
    private GExpander mMeasurePointsBtn;
    private GEndExpander mEndSheetResizeBtn;
    private GEndExpander mEndMeasurePtsBtn;
    /// <summary>
    /// Cache of the smallest sheet that still holds the contents plus margins; Bound2.Empty means
    /// recompute on next read, and AlignLayContents resets it.
    /// </summary>
    private Bound2 mMinSheetBound = Bound2.Empty;

    private Widget mWidget;

    #endregion

    #region Constructors

    public LayoutGlob(Layout lay) : base(lay) { mLay = lay; }

    #endregion

    #region Layout Interface

    private double SheetWidth {
      get => mLay.SheetSize.X;
      // EQ skips the whole realign and redraw when the value is unchanged; the Size2 is rebuilt
      // because only one axis changes.
      set {
        if (mLay.SheetSize.X.EQ(value))
          return;

        mLay.SheetSize = new Size2(value, mLay.SheetSize.Y);
        DataToScreen(EGTag.SheetWidth);
        AlignLayContents();
      }
    }

    private double SheetHeight {
      get => mLay.SheetSize.Y;
      set {
        if (mLay.SheetSize.Y.EQ(value))
          return;

        mLay.SheetSize = new Size2(mLay.SheetSize.X, value);
        DataToScreen(EGTag.SheetHeight);
        AlignLayContents();
      }
    }

    /// <summary>
    /// Expands the content bound outward by the sheet margins, e.g. contents spanning X 10..110
    /// with Left 5 and Right 5 give X 5..115, a minimum width of 110. This is the lower limit of
    /// the size text boxes and the clamp for dragging.
    /// </summary>
    private Bound2 MinSheetBound {
      get {
        if (mMinSheetBound.IsEmpty) {
          var bound = mLay.ContentBound;
          var sheetMargin = mLay.SheetMargin;
          mMinSheetBound = new Bound2(bound.XMin - sheetMargin.Left, bound.YMin - sheetMargin.Bottom, bound.XMax + sheetMargin.Right, bound.YMax + sheetMargin.Top);
        }
        return mMinSheetBound;
      }
    }

    #endregion

    #region Interface

    /// <summary>
    /// Closes whichever expander is open by executing its Done button, which runs EndSheetWidgets
    /// and clears the active widget.
    /// </summary>
    internal void DetachWidgets() {
      if (mMeasurePointsBtn != null && mMeasurePointsBtn.IsExpanded)
        mEndMeasurePtsBtn?.Execute();
      if (mSheetResizeBtn != null && mSheetResizeBtn.IsExpanded)
        mEndSheetResizeBtn?.Execute();
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Each call rebuilds the elements and reassigns the expander fields, so DetachWidgets and the
    /// mode handlers always act on the latest buttons.
    /// </summary>
    public override void GetUI(List<GElement> set) {
      set.Add(new GHeader(EGTag.Layout));

      // Sheet resizing is offered only when there are parts and the sheet is rectangular.
      if (((FlatArranger)mLay).PartCount > 0 && mLay.IsRectangleSheet) {
        set.Add(mSheetResizeBtn = new GExpander(EGTag.ChangeSheetSize, StartSheetResize) { ButtonLook = true, Transient = true, Rank = -1 });
        // The box binds to the property by name; values below the minimum sheet width are out of
        // range.
        set.Add(new GTextBox(EGTag.SheetWidth, this, nameof(SheetWidth), MinSheetBound.Width, double.MaxValue, 5) { Rank = -1 });
        set.Add(new GTextBox(EGTag.SheetHeight, this, nameof(SheetHeight), MinSheetBound.Height, double.MaxValue, 5) { Rank = -1 });
        set.Add(mEndSheetResizeBtn = new GEndExpander(EGTag.Done, EndSheetWidgets, mSheetResizeBtn) { Rank = -1 });
      }

      set.Add(new GButton(EGTag.ExportRemnant, HandleExportRemnants) { NoGang = true, Disabled = !mLay.RemnantParts.Any(), ToolTip = 6396.XL() });
      if (((IStepCollection)mLay).Config.Machine.Cut.DetectLine) {
        set.Add(mMeasurePointsBtn = new GExpander(EGTag.MeasurePoints, HandleMeasurePointsBtn) { ButtonLook = true, NoGang = true });
        if (!mLay.MeasurePts.IsDefaultOrEmpty)
          mMeasurePointsBtn.ToolTip = mLay.MeasurePts.Select(a => a.ToString(UI.UnitScale)).ToCSV(Environment.NewLine, "'");
        set.Add(new GPrompt(EGTag.None, 6392.XL()));
        if (JobEditor.Current != null)
          set.Add(new GButton(EGTag.CopyMeasurePoints, HandleCopyMeasurePts) { ToolTip = 6393.XL() });

        set.Add(mEndMeasurePtsBtn = new GEndExpander(EGTag.Done, EndSheetWidgets, mMeasurePointsBtn));
      }
    }

    public override void OnDraw() => mWidget?.OnDraw();
    public override void OnMouseOverVM(P.EMouse em) => mWidget?.OnMouseOverVM(em);

    #endregion

    #region Privates

    /// <summary>
    /// Content bound changes after alignment, so the cached minimum must be reset. The zoom bound
    /// is inflated by a twentieth of the diagonal, e.g. 50 for a diagonal of 1000.
    /// </summary>
    private void AlignLayContents() {
      mLay.AlignContentsToCorner(mLay.Settings.Nest.NestStartCorner);
      mMinSheetBound = Bound2.Empty;
      Redraw();
      if (Lux.UIScene == null)
        return;

      var bound = ((IStepCollection)mLay).Bound;
      Lux.UIScene.TotalBound2 = bound.InflatedL(bound.Diagonal / 20);
      Lux.UIScene.ZoomExtents(0);
    }

    private void DetachLayWidgets() => CurrentGang.OfType<ConcatGlob>().SelectMany(b => b.Globs)!.OfType<CutTechGlob>().ForEach(a => a.DetachWidgets());

    /// <summary>
    /// Done handler for both expanders: drops the active widget and clears the prompt.
    /// </summary>
    private void EndSheetWidgets() {
      mWidget = null;
      GlobHost.ShowPrompt(null);
      Redraw();
    }

    /// <summary>
    /// Copies this layout's measure points onto every other pattern in the job that shares its
    /// sheet. Each target's existing points are cleared first. A message is shown only if at least
    /// one pattern was updated.
    /// </summary>
    private void HandleCopyMeasurePts() {
      var job = JobEditor.Current?.Job;
      if (job == null)
        return;
      var target = job.Patterns.FirstOrDefault(x => x.Layout == mLay);
      if (target == null)
        return;

      int cnt = 0;
      foreach (var pat in job.Patterns) {
        if (pat == target || pat.Sheet != target.Sheet)
          continue;
        var lay = pat.Layout;
        lay.ClearMeasurePts();
        foreach (var pt in mLay.MeasurePts)
          lay.AddMeasurePt(pt);
        cnt++;
      }

      if (1 <= cnt)
        FX.Out(EOut.Message, 6394.XL(cnt));
    }

    /// <summary>
    /// Writes each remnant to its own file, adding _1, _2… only when there are several. The writer
    /// is GEO only if the chosen extension is .geo in any case; otherwise DXF is written, e.g.
    /// "scrap.txt" with two remnants gives scrap_1.dxf and scrap_2.dxf.
    /// </summary>
    private void HandleExportRemnants() {
      var pls = mLay.RemnantParts.ToArray();
      if (pls.Length == 0)
        return;
      if (FX.GetSaveFilename(GlobHost.It, FileDialog.EPath.App_Geo, out var file)) {
        var dir = System.IO.Path.GetDirectoryName(file);
        var name = System.IO.Path.GetFileNameWithoutExtension(file);
        var ext = System.IO.Path.GetExtension(file);
        bool geo = ext.ToLower() == ".geo";
        for (int i = 0; i < pls.Length; i++) {
          var f = System.IO.Path.Combine(dir, pls.Length == 1 ? name : name + "_" + (i + 1)) + (geo ? ".geo" : ".dxf");
          var drawn = new Drawing2();
          drawn.Add(pls[i]);
          if (geo)
            GEOWriter.Save(drawn, f);
          else
            DXFWriter.Save(drawn, f, UI.Unit);
          FX.Out(EOut.Message, 6395.XL(f));
        }
      }
    }

    /// <summary>
    /// Ends the resize mode first so only one widget is active.
    /// </summary>
    private void HandleMeasurePointsBtn() {
      mEndSheetResizeBtn?.Execute();
      DetachLayWidgets();
      mWidget = new MeasurePtWidget(this);
    }

    private void StartSheetResize() {
      // Ends the measure-point mode first so only one widget is active.
      mEndMeasurePtsBtn?.Execute();
      DetachLayWidgets();
      mWidget = new SheetResizeWidget(this);
      GlobHost.ShowPrompt(9049.XL());
      Redraw();
    }

    #endregion

    #region Private Classes

    /// <summary>
    /// Base for the editing modes; every hook is a no-op unless overridden.
    /// </summary>
    private abstract class Widget
    {
      protected readonly LayoutGlob Owner;
      public Widget(LayoutGlob owner) { Owner = owner; }

      public virtual void OnDraw() { }
      public virtual void OnMouseOverVM(P.EMouse em) { }
      public virtual void Refresh() { }
    }

    private class SheetResizeWidget : Widget
    {
      #region Fields

      /// <summary>
      /// Set on mouse down only if the press lands inside the resize handle; later moves and the
      /// drag end are ignored otherwise.
      /// </summary>
      private bool mResizeStarted;
      /// <summary>
      /// Preview rectangle while dragging; null makes OnDraw show the real sheet outline.
      /// </summary>
      private Pline mSheetPline;
      /// <summary>
      /// Handle triangle, rebuilt on every draw and hit-tested on mouse down.
      /// </summary>
      private Pline mResizePline;

      #endregion

      #region Constructors

      public SheetResizeWidget(LayoutGlob owner) : base(owner) { }

      #endregion

      #region Properties

      private Layout Lay => Owner.mLay;

      /// <summary>
      /// Corner diagonally opposite the nest start corner; the marker is oriented from here.
      /// </summary>
      private ECorner SheetResizeCorner {
        get {
          switch (Lay.Settings.Nest.NestStartCorner) {
            case ECorner.BL: return ECorner.TR;
            case ECorner.BR: return ECorner.TL;
            case ECorner.TL: return ECorner.BR;
            default: return ECorner.BL;
          }
        }
      }

      #endregion

      #region Overrides

      public override void OnDraw() {
        Lux.Layer = ELayer.Hi;
        Lux.Color = new Color32("#FFFF4080");
        var pl = mSheetPline ?? Lay.SheetOutline;
        Lux.DrawPline(pl);
        var bnd = pl.Bound;
        // Dividing by PixelsPerMM keeps the handle a fixed 45 pixels on screen as zoom changes.
        var s = 45 / Lux.UIScene.PixelsPerMM;
        Point2[] pts;
        // The triangle sits at the corner horizontally opposite the start corner (BL gives
        // bottom-right), the corner OnSizeChanged moves.
        switch (Lay.Settings.Nest.NestStartCorner) {
          case ECorner.BL: pts = Geo.P2(new double[] { bnd.XMax - s, bnd.YMin, bnd.XMax, bnd.YMin, bnd.XMax, bnd.YMin + s }); break;
          case ECorner.BR: pts = Geo.P2(new double[] { bnd.XMin + s, bnd.YMin, bnd.XMin, bnd.YMin, bnd.XMin, bnd.YMin + s }); break;
          case ECorner.TL: pts = Geo.P2(new double[] { bnd.XMax - s, bnd.YMax, bnd.XMax, bnd.YMax, bnd.XMax, bnd.YMax - s }); break;
          default: pts = Geo.P2(new double[] { bnd.XMin + s, bnd.YMax, bnd.XMin, bnd.YMax, bnd.XMin, bnd.YMax - s }); break;
        }
        mResizePline = new Pline(pts).Close();
        Lux.FillPline(mResizePline, 0);
        Lux.Color = Color32.Gray(220);

        var corner = SheetResizeCorner;
        var dir1 = corner.DirectionVector();
        var dir2 = dir1.Rotated(Math.PI / 2);
        var cornerPt = bnd.GetCorner(corner);
        // The circle marker sits halfway between SheetResizeCorner and the midpoint of the
        // triangle's closing edge.
        var pt = cornerPt.Midpoint(mResizePline.Segs.Last().GetPointAt(0.5));
        var cs = new CoordSystem(pt.ToPoint3(), dir1.ToVector3(), dir2.ToVector3());
        Lux.DrawMarker(EMarker2D.Circle, cs, 2 / Lux.UIScene.PixelsPerMM, false);
      }

      public override void OnMouseOverVM(P.EMouse em) {
        // Every event is marked handled while this widget is active.
        GLMouse.Handled = true;
        switch (em) {
          case P.EMouse.Down:
            mResizeStarted = MouseOnSheetResize();
          break;
          case P.EMouse.Move:
            if (mResizeStarted)
              OnSizeChanged();
          break;
          case P.EMouse.DragEnd: {
            if (mResizeStarted) {
              mResizeStarted = false;
              if (mSheetPline != null) {
                var bnd = mSheetPline.Bound;
                // Preview is cleared before committing so redraws show the real outline. Height
                // and width are set separately, each realigning and redrawing.
                mSheetPline = null;
                Owner.SheetHeight = bnd.Height;
                Owner.SheetWidth = bnd.Width;
              }
            }
          }
          break;
        }
      }

      #endregion

      #region Privates

      private bool MouseOnSheetResize() => mResizePline.Contains(Lux.PixelToWorld(GLMouse.DownPos)) >= 0;

      /// <summary>
      /// Moves only the two sides meeting at the handle corner and never lets them pass
      /// MinSheetBound; the other sides stay on the minimum bound. For BL with minimum X 0..100, Y
      /// 0..50, a mouse at (130, -20) gives X 0..130, Y -20..50, while (80, 10) leaves it at the
      /// minimum.
      /// </summary>
      private void OnSizeChanged() {
        var pt = GLMouse.Pos2D;
        var x = (float)pt.X;
        var y = (float)pt.Y;
        var bnd = Owner.MinSheetBound;
        double xMin, xMax, yMax, yMin;
        switch (Lay.Settings.Nest.NestStartCorner) {
          case ECorner.BL: (xMin, xMax, yMax, yMin) = (bnd.XMin, Math.Max(x, bnd.XMax), bnd.YMax, Math.Min(y, bnd.YMin)); break;
          case ECorner.BR: (xMin, xMax, yMax, yMin) = (Math.Min(x, bnd.XMin), bnd.XMax, bnd.YMax, Math.Min(y, bnd.YMin)); break;
          case ECorner.TL: (xMin, xMax, yMax, yMin) = (bnd.XMin, Math.Max(x, bnd.XMax), Math.Max(y, bnd.YMax), bnd.YMin); break;
          default: (xMin, xMax, yMax, yMin) = (Math.Min(x, bnd.XMin), bnd.XMax, Math.Max(y, bnd.YMax), bnd.YMin); break;
        }
        mSheetPline = Pline.MakeRectangle(xMin, yMin, xMax, yMax);
        Owner.Redraw();
      }

      #endregion
    }

    private class MeasurePtWidget : Widget
    {
      #region Fields

      /// <summary>
      /// Candidate points, captured once when the widget is created.
      /// </summary>
      private List<SheetMeasurePt> mPossible;
      /// <summary>
      /// Nearest candidate within pick distance, or null.
      /// </summary>
      private SheetMeasurePt mUnder;

      #endregion

      #region Constructors

      public MeasurePtWidget(LayoutGlob owner) : base(owner) { mPossible = owner.mLay.PossibleMeasurePts.ToList(); }

      #endregion

      #region Overrides

      public override void OnDraw() {
        // RectO marks a point already chosen, RectOX one that clicking would add.
        if (mUnder != null) {
          if (Owner.mLay.MeasurePts.Contains(mUnder)) {
            Lux.Layer = ELayer.X;
            Lux.DrawPointMarker(mUnder.Pt, 20, float.MaxValue, EPointMarker2D.RectO);
          }
          else {
            Lux.Layer = ELayer.X;
            Lux.DrawPointMarker(mUnder.Pt, 20, float.MaxValue, EPointMarker2D.RectOX);
          }
        }
      }

      public override void OnMouseOverVM(P.EMouse em) {
        GLMouse.Handled = true;
        switch (em) {
          case P.EMouse.Move: {
            var it = GetClosePt();
            // Redraws only when the hovered point changes.
            if (it != mUnder) {
              mUnder = it;
              Owner.Redraw();
            }
          }
          break;
          case P.EMouse.Up: {
            // Mouse up toggles the hovered point: removes it if chosen, otherwise adds it.
            if (mUnder != null) {
              if (Owner.mLay.MeasurePts.Contains(mUnder))
                Owner.mLay.MeasurePts = Owner.mLay.MeasurePts.Remove(mUnder);
              else
                Owner.mLay.AddMeasurePt(mUnder);
              Owner.Redraw();
            }
          }
          break;
        }
      }

      #endregion

      #region Privates

      /// <summary>
      /// Linear scan for the nearest candidate; ties keep the first. It returns null when the
      /// closest is not strictly nearer than FX.PickBoxF.
      /// </summary>
      private SheetMeasurePt GetClosePt() {
        var pt = GLMouse.Pos2D;
        SheetMeasurePt it = null;
        double dist = double.MaxValue;
        foreach (var a in mPossible) {
          var d = a.Pt.DistTo(pt);
          if (d < dist) {
            it = a;
            dist = d;
          }
        }
        return dist < FX.PickBoxF ? it : null;
      }

      #endregion
    }

    #endregion
  }
}
