/*
 * Hosts the 2D drawing editor for a part: on activation it builds the command bar from the user's
 * permissions, restores the saved view and hooks selection events, and on deactivation it tears
 * everything down and saves the view back into the drawing. HandleCmd switches between a measuring
 * tool (mMeasure) and sketching (mSketching); starting one clears the other, and pressing the same
 * command again turns it off. Sketching mounts the mode bar with sModes and sHotKeys, and the mode
 * bar calls SetMode, which keeps at most one DwgWidget attached in mWidget. The union,
 * intersection and subtraction modes run at once through DoBoolean instead of attaching a widget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Flux {
  /// <summary>Drawing 2D agent.</summary>
  class DwgAgent : PartEditAgent {
    /// <summary>
    /// Replaced from mPart.Dwg on every Refresh, so it follows the part's current drawing.
    /// </summary>
    Drawing2 mDwg;
    DrawingVM mDwgVM;
    //
    DwgWidget mWidget;
    /// <summary>
    /// Non-null only while the measure tool is active; KeyWatch and the draw commands test it.
    /// </summary>
    Measure2D mMeasure;
    /// <summary>
    /// Toggle flag for the draw commands: the first press starts sketching and the next press of
    /// either draw command ends it.
    /// </summary>
    bool mSketching;
    //
    static readonly EMode[] sModes = { EMode.Pick, EMode.SP,
                                       EMode.Line, EMode.Lines, EMode.Parallel, EMode.LineTangent,
                                       EMode.LinePerpendicular, EMode.Bendline,
                                       EMode.SP,
                                       EMode.Arc, EMode.Arc2P, EMode.Arc3P, EMode.ArcTangent,
                                       EMode.SP,
                                       EMode.Rect, EMode.RectCenter,
                                       EMode.SP,
                                       EMode.Circle, EMode.Circle2P, EMode.Circle3P, EMode.Circle2T, EMode.Circle3T,
                                       EMode.Point, 
                                       EMode.SP,
                                       EMode.PolygonIns, EMode.PolygonCircum, EMode.PolygonEdge,
                                       EMode.NL,
                                       EMode.Fillet, EMode.Chamfer, EMode.InFillet, EMode.CornerStep,
                                       EMode.SP,
                                       EMode.EdgeRecess, EMode.EdgeU, EMode.EdgeV, EMode.Keyslot, EMode.Fillet3Seg,
                                       EMode.SP,
                                       EMode.Extend, EMode.Trim,
                                       EMode.SP,
                                       EMode.Join,
                                       EMode.Offset, EMode.Move, EMode.Rotate, EMode.Scale, EMode.Mirror,
                                       EMode.SP,
                                       EMode.RectArray, EMode.PolarArray, 
                                       EMode.NL,
                                       EMode.Union, EMode.Intersection, EMode.Subtraction,
                                       EMode.SP,
                                       EMode.CopyNotch, EMode.DeleteNotch, EMode.MirrorNotch, 
                                       EMode.SP, 
                                       EMode.Spline, EMode.Profile, EMode.Text, EMode.Truetype, EMode.CommonShape,
                                       EMode.SP,
                                       EMode.DSimple, EMode.DBaseline, EMode.DContinue, EMode.DHorzOrdinate, EMode.DVertOrdinate,
                                       EMode.SP,
                                       EMode.DAngle, EMode.DRadius, EMode.DInRadius, EMode.DCallout, EMode.DSegment, };

    /// <summary>
    /// Passed with sModes to ModeBar.Mount; each key lists a group of modes in the same order they
    /// appear in sModes, and Escape and Q both lead back to Pick.
    /// </summary>
    static readonly Dictionary<Key, EMode[]> sHotKeys = new() {
      { Key.A, new[] { EMode.Arc, EMode.Arc2P, EMode.Arc3P, EMode.ArcTangent } },
      { Key.B, new[] { EMode.Bendline } },
      { Key.C, new[] { EMode.Circle, EMode.Circle2P, EMode.Circle3P, EMode.Circle2T, EMode.Circle3T, EMode.Point } },
      { Key.D, new[] { EMode.DSimple, EMode.DBaseline, EMode.DContinue, EMode.DHorzOrdinate, EMode.DVertOrdinate,
                       EMode.DAngle, EMode.DRadius, EMode.DInRadius, EMode.DCallout, EMode.DSegment } },
      { Key.E, new[] { EMode.Extend } },
      { Key.F, new[] { EMode.Fillet, EMode.Chamfer, EMode.InFillet, EMode.CornerStep } },
      { Key.G, new[] { EMode.PolygonIns, EMode.PolygonCircum, EMode.PolygonEdge } },
      { Key.H, new[] { EMode.Offset, EMode.Move, EMode.Rotate, EMode.Scale, EMode.Mirror } },
      { Key.J, new[] { EMode.Join } },
      { Key.L, new[] { EMode.Line, EMode.Lines, EMode.Parallel, EMode.LineTangent, EMode.LinePerpendicular } },
      { Key.N, new[] { EMode.EdgeRecess, EMode.EdgeU, EMode.EdgeV, EMode.Keyslot, EMode.Fillet3Seg } },
      { Key.P, new[] { EMode.CopyNotch, EMode.DeleteNotch, EMode.MirrorNotch } },
      { Key.Escape, new[] { EMode.Pick } },
      { Key.Q, new[] { EMode.Pick } },
      { Key.R, new[] { EMode.Rect, EMode.RectCenter } },
      { Key.T, new[] { EMode.Trim } },
      { Key.U, new[] { EMode.Union, EMode.Intersection, EMode.Subtraction} },
      { Key.V, new[] { EMode.Spline, EMode.Profile, EMode.Text, EMode.Truetype, EMode.CommonShape } },
      { Key.Y, new[] { EMode.RectArray, EMode.PolarArray } }
    };

    /// <summary>
    /// Caches the part's drawing; Refresh reads it again from the part later.
    /// </summary>
    public DwgAgent(PartEditor pe) : base(pe) { mDwg = pe.Part.Dwg; }

    public override void Activate(bool active) {
      base.Activate(active);
      if (active) {
        bool cad = Permit.CAD2D;
        bool edit = Permit.Edit2D;
        bool viewer = Permit.Viewer;
        // Bend annotations are updated before the command bar and scene are built from the
        // drawing.
        mDwg.UpdateBendAnnotations();
        // In a Boost session the draw button becomes the bend-lines command; otherwise it is the
        // full draw command only with edit permission, and ECmd.NA fills the slot when neither
        // applies.
        ECmd draw = FX.BoostSession ? ECmd.MBBendLines : edit ? ECmd.MADraw : ECmd.NA;
        CmdBar.SetCmds(ECmd.MBBendParams, ECmd.SP,
                       draw, cad || viewer ? ECmd.Measure : ECmd.NA,
                       ECmd.NL, viewer ? ECmd.NA : ECmd.DrawLayer, ECmd.SP,
                       viewer ? ECmd.NA : ECmd.FormConfig, ECmd.Help,
                       Permit.ShopFloor ? ECmd.ShopFloor : ECmd.NA);
        // Restores the view stored into the drawing when this agent was last deactivated; on first
        // use the state is null and Refresh keeps the default view.
        Refresh((AgentState)mDwg.AgentState);
        // A click on empty canvas starts rectangle selection through DwgSelect.
        BHub.ClickOnEmptySpace = DwgSelect;
        BHub.SelectionChanged += OnSelectionChanged;
      } else {
        // Deactivation detaches the measure tool and the widget and unhooks the events set up on
        // activation.
        mMeasure?.Detach();
        mMeasure = null;
        mWidget?.Detach();
        mWidget = null;
        ModeBar.It.Unmount();
        BHub.SelectionChanged -= OnSelectionChanged;
        BHub.ClickOnEmptySpace = null;
        // Must run before mScene is cleared, because State builds its AgentState from mScene and
        // would return null afterwards.
        mDwg.AgentState = State;
        mScene = null; // release memory
      }
    }

    public override bool HandleCmd(ECmd cmd, object[] data) {
      switch (cmd) {
      // Measure is a toggle: it opens a Measure2D when none exists and detaches it otherwise.
      case ECmd.Measure:
        if (Permit.Viewer || Permit.CAD2D) {
          // Clears any sketching widget and the mode bar before switching tools.
          ResetMode();
          if (mMeasure == null) {
            // Clearing the flag means the next draw command starts sketching instead of being read
            // as a second press that turns it off.
            mSketching = false;
            mMeasure = new Measure2D(mDwg);
            CmdBar.SelectedCmd = ECmd.Measure;
          } else {
            mMeasure.Detach();
            mMeasure = null;
            CmdBar.SelectedCmd = ECmd.NA;
          }
        }
        break;
      // Both draw commands share the toggle; only MADraw mounts the full mode bar, while the
      // bend-lines command goes straight to the Bendline widget.
      case ECmd.MBBendLines:
      case ECmd.MADraw:
        if (Permit.CAD2D) {
          ResetMode();
          if (!mSketching) {
            // Starting sketching closes the measure tool, so the two are never active together.
            mMeasure?.Detach();
            mMeasure = null;
            mSketching = true;
            CmdBar.SelectedCmd = cmd;
            if (cmd == ECmd.MADraw) {
              ModeBar.It.Mount(SetMode, sModes, sHotKeys);
              ModeBar.It.ShowLayers(mDwg.Layers.ToArray(), SetCurrentLayer);
              ModeBar.It.Enable(false, 363, EMode.ParametricDuct, EMode.SP);
              ModeBar.It.SelMode = EMode.Pick;
            } else {
              SetMode(EMode.Bendline);
              FX.Out(EOut.Document, 4958);
            }
            // Called with null arguments only to set the enabled state of the boolean buttons for
            // the current selection.
            OnSelectionChanged(null, null);
          } else {
            // Second press ends sketching; ResetMode above has already unmounted the mode bar and
            // detached the widget.
            mSketching = false;
            CmdBar.SelectedCmd = ECmd.NA;
          }
        }
        break;
      // AppSettings returns false so a caller can handle it; a pick that matches no case breaks
      // out and reaches base.HandleCmd.
      case ECmd.FormConfig:
        var gtags = new[] { EGTag.PartSettings, EGTag.AppSettings, EGTag.Separator, EGTag.Cancel };
        switch (UI.PickOne(gtags)) {
        case EGTag.PartSettings:
          SheafEdit.Run(SheafEdit.EPreset.Part, mPart);
          return true;
        case EGTag.AppSettings:
          return false; // propagate
        case EGTag.Cancel:
          return true;
        }
        break;
      case ECmd.DrawLayer:
        var lays = new List<EGTag> { EGTag.Layers };
        // The Blocks entry is offered only in experimental or developer builds, and only when the
        // drawing has at least one block.
        if (Experimental.DwgRelated || BA.DeveloperMC) {
          if (mPart.Dwg.Blocks.Count > 0)
            lays.Add(EGTag.Blocks);
        }
        lays.AddM(EGTag.Separator, EGTag.Cancel);
        switch (UI.PickOne(lays.ToArray())) {
        case EGTag.Layers:
          BA.RunDialog(new LayersDlg(mDwg));
          // The dialog may change the layers, so the layer list in a visible mode bar is rebuilt.
          if (ModeBar.It?.IsVisible ?? false)
            ModeBar.It.ShowLayers(mDwg.Layers.ToArray(), SetCurrentLayer);
          break;
        case EGTag.Blocks:
          BA.RunDialog(new BlocksDlg(mDwg));
          break;
        }
        return true;
      // Any other command ends sketching and clears the command-bar highlight before the base
      // class handles it.
      default:
        ResetMode();
        mSketching = false;
        CmdBar.SelectedCmd = ECmd.NA;
        break;
      }
      BA.MainWin.Focus(); // De-focus edit box
      return base.HandleCmd(cmd, data);
    }

    /// <summary>
    /// SelectAll is refused when nothing is visible; with execute false it only reports that it is
    /// available.
    /// </summary>
    public override bool HandleEditCmd(EEditCmd cmd, bool execute) {
      if (cmd == EEditCmd.SelectAll) {
        if (!mDwg.VisibleEntities.Any())
          return false;
        if (execute)
          BHub.Selection = mDwg.VisibleEntities.ToArray();
        return true;
      }
      return base.HandleEditCmd(cmd, execute);
    }

    /// <summary>
    /// Escape while measuring toggles the measure tool off through the same path as its button;
    /// every other key is left unhandled.
    /// </summary>
    protected override bool KeyWatch(Key key) {
      if (key == Key.Escape && mMeasure != null) {
        HandleCmd(ECmd.Measure, null);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Enables the boolean modes only when at least two closed polylines are selected, e.g. one
    /// closed and one open polyline leaves them disabled.
    /// </summary>
    static void OnSelectionChanged(object sender, EventArgs e) {
      var mb = ModeBar.It;
      var sel = Hub.GetSelection<Entity2>();
      List<E2Pline> plines = (from a in sel.OfType<E2Pline>() where a.Pline.IsClosed select a).ToList();
      bool en = plines.Count > 1;
      mb.Enable(en, 399, EMode.Union, EMode.Subtraction, EMode.Intersection);
    }

    /// <summary>
    /// Rebuilds the scene from a fresh view model; the view bound is widened by a twentieth of its
    /// diagonal, so a drawing with a 100-unit diagonal gets 5 passed to InflatedL.
    /// </summary>
    public override void Refresh(AgentState state) {
      mDwg = mPart.Dwg;
      var bound = mDwg.FullBound;
      // mDwgVM is assigned inside this expression and its Pick method becomes the scene's 2D
      // picker.
      var vm = MakeWrapperVM(mDwgVM = DrawingVM.Make(mDwg));
      mScene = new Scene(vm, bound.InflatedL(bound.Diagonal / 20)) {
        Picker2D = mDwgVM.Pick
      };
      if (state != null)
        state.ApplyTo(mScene);
      Lux.UIScene = mScene;
    }

    public override AgentState State => mScene != null ? new AgentState(mScene) : null;

    /// <summary>
    /// Recomputes the bound from the drawing, so entities added since Refresh are included, using
    /// the same one-twentieth margin.
    /// </summary>
    public override void ZoomExtents() {
      var bound = mDwg.FullBound;
      Lux.UIScene.TotalBound2 = bound.InflatedL(bound.Diagonal / 20);
      base.ZoomExtents();
    }

    /// <summary>
    /// Starts rectangle selection only when no mode bar is running; the click position is not used.
    /// </summary>
    void DwgSelect(Point2 pos) {
      if (!ModeBar.Running)
        new Entity2Selector(mDwg);
    }

    /// <summary>
    /// Applies one boolean operation to all selected closed polylines and replaces them with the
    /// results on the layer of the largest one.
    /// </summary>
    void DoBoolean(EMode mode) {
      var op = mode == EMode.Union ? PlineBoolean.EOp.Union :
               mode == EMode.Intersection ? PlineBoolean.EOp.Intersection : PlineBoolean.EOp.Subtraction;
      // Sorting by area in descending order puts the largest polyline first; that order is what
      // PlineBoolean receives and sets the layer used for the results.
      var plines = Hub.GetSelection<E2Pline>().Where(a => a.Pline.IsClosed).OrderByDescending(a => a.Pline.Area).ToList();
      if (plines.Count > 1) {
        BHub.ClearSelection();
        List<Pline> result;
        // A union of polylines without curves goes through Boolean.Union; every other case uses
        // PlineBoolean.
        if (plines.All(a => !a.Pline.HasCurves) && mode == EMode.Union)
          result = Boolean.Union(plines.Select(a => a.Pline).ToList()).ToList();
        else
          result = PlineBoolean.DoOperation(op, plines.Select(a => a.Pline)).ToList();
        // The originals are removed only when the operation produced something, and an undo step
        // is marked only in that case.
        if (result.Count > 0) {
          var lay = plines[0].Layer;
          foreach (var p in plines)
            mDwg.Entities.Remove(p);
          foreach (var r in result)
            mDwg.Entities.Add(new E2Pline(r) { Layer = lay });
          Undo.Mark(mode.XL());
        }
      }
    }

    /// <summary>
    /// Clears the glob display, the selection and the tooltip, then detaches the widget and
    /// unmounts the mode bar.
    /// </summary>
    void ResetMode() {
      GlobHost.Display(null);
      BHub.ClearSelection();
      Glob.ToolTipSrc = null;
      mWidget?.Detach();
      mWidget = null;
      ModeBar.It.Unmount();
    }

    /// <summary>
    /// A layer that is not in the drawing leaves the current layer unchanged.
    /// </summary>
    void SetCurrentLayer(Layer2 layer) {
      if (mDwg.Layers.Contains(layer))
        mDwg.CurrentLayer = layer;
    }

    /// <summary>Set sketching mode.</summary>
    /// <returns>success</returns>
    bool SetMode(EMode mode) {
      // The previous widget is detached first, so only one widget at a time receives input.
      mWidget?.Detach();
      DwgWidget w;
      // Boolean modes act once on the current selection and return false, since they leave no
      // widget attached.
      if (mode == EMode.Union || mode == EMode.Subtraction || mode == EMode.Intersection) {
        DoBoolean(mode);
        BHub.ClearSelection();
        return false;
      }
      switch (mode) {
      case EMode.Pick:           w = new DwgPick(mDwg); break;
      case EMode.Point:          w = new PointMaker(mDwg); break;
      case EMode.Line:           w = new LineMaker(mDwg); break;
      case EMode.Lines:          w = new ConnectedLinesMaker(mDwg); break;
      case EMode.Arc2P:          w = new Arc2PMaker(mDwg); break;
      case EMode.Arc3P:          w = new Arc3PMaker(mDwg); break;
      case EMode.Arc:            w = new ArcCenterPtMaker(mDwg); break;
      case EMode.ArcTangent:     w = new ArcTangentPtMaker(mDwg); break;
      case EMode.CopyNotch:      w = new NotchCopy(mDwg); break;
      case EMode.Circle:         w = new CircleMaker(mDwg); break;
      case EMode.Circle2P:       w = new Circle2PMaker(mDwg); break;
      case EMode.Circle3P:       w = new Circle3PMaker(mDwg); break;
      case EMode.Rect:           w = new RectMaker(mDwg); break;
      case EMode.RectCenter:     w = new RectCenterMaker(mDwg); break;
      case EMode.PolygonIns:     w = new PolygonInscribedMaker(mDwg); break;
      case EMode.PolygonCircum:  w = new PolygonCircumscribedMaker(mDwg); break;
      case EMode.PolygonEdge:    w = new PolygonEdgeMaker(mDwg); break;
      case EMode.Bendline:       w = new BendlineMaker(mDwg); break;
      case EMode.Circle3T:       w = new CircleTTTMaker(mDwg); break;
      case EMode.Circle2T:       w = new CircleTTRMaker(mDwg); break;
      case EMode.InFillet:       w = new FilletInMaker(mDwg); break;
      case EMode.Fillet3Seg:     w = new Fillet3SegMaker(mDwg); break;
      case EMode.Fillet:         w = new FilletCornerMaker(mDwg); break;
      case EMode.Join:           w = new Joiner(mDwg); break;
      case EMode.Chamfer:        w = new ChamferMaker(mDwg); break;
      case EMode.CornerStep:     w = new CornerStepMaker(mDwg); break;
      case EMode.Parallel:       w = new ParallelLineMaker(mDwg); break;
      case EMode.Rotate:         w = new XfmRotate(mDwg); break;
      case EMode.Trim:           w = new Trimmer(mDwg); break;
      case EMode.Extend:         w = new Extender(mDwg); break;
      case EMode.EdgeRecess:     w = new EdgeRecessMaker(mDwg); break;
      case EMode.EdgeU:          w = new EdgeUCutMaker(mDwg); break;
      case EMode.EdgeV:          w = new EdgeVCutMaker(mDwg); break;
      case EMode.Spline:         w = new SplineMaker(mDwg); break;
      case EMode.Offset:         w = new Offset(mDwg); break;
      case EMode.Scale:          w = new XfmScale(mDwg); break;
      case EMode.Mirror:         w = new XfmMirror(mDwg); break;
      case EMode.Move:           w = new XfmMove(mDwg); break;
      case EMode.LineTangent:    w = new LineTangentMaker(mDwg); break;
      case EMode.Text:           w = new TextMaker(mDwg); break;
      case EMode.Truetype:       w = new TruetypeMaker(mDwg); break;
      case EMode.DSimple:        w = new DimLineSimpleMaker(mDwg); break;
      case EMode.DBaseline:      w = new DimLineBaselineMaker(mDwg); break;
      case EMode.DContinue:      w = new DimLineContinueMaker(mDwg); break;
      case EMode.DHorzOrdinate:  w = new DimOrdHorzMaker(mDwg); break;
      case EMode.DVertOrdinate:  w = new DimOrdVertMaker(mDwg); break;
      // The same maker serves both radius modes; the flag is true only for the inner radius.
      case EMode.DRadius:        w = new DimArcMaker(mDwg, false); break;
      case EMode.DInRadius:      w = new DimArcMaker(mDwg, true); break;
      case EMode.DAngle:         w = new DimAngleMaker(mDwg); break;
      case EMode.DCallout:       w = new DimCalloutMaker(mDwg); break;
      case EMode.DSegment:       w = new DimSegmentMaker(mDwg); break;
      case EMode.LinePerpendicular:
                                 w = new PerpendicularLineMaker(mDwg); break;
      case EMode.Keyslot:        w = new KeyslotMaker(mDwg); break;
      case EMode.RectArray:      w = new ArrayerRect(mDwg); break;
      case EMode.PolarArray:     w = new ArrayerPolar(mDwg); break;
      case EMode.DeleteNotch:    w = new NotchDelete(mDwg); break;
      case EMode.MirrorNotch:    w = new NotchMirror(mDwg); break;
      case EMode.CommonShape:    w = new ShapeMakerWidget(mDwg); break;
      case EMode.Profile:        w = new ProfileMaker(mDwg); break;
      // Any mode without a case, such as the SP and NL separators, leaves no widget attached.
      default:                   w = null; break;
      }
      mWidget = w;
      mWidget?.Attach();
      // True only when a widget was attached; Pick always attaches a DwgPick.
      return mode == EMode.Pick || mWidget != null;
    }
  }
}
