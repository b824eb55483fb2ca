/*
 * Builds the property-panel UI for 2D drawing entities: one glob for a single entity, one for a
 * multi-entity selection, and specialised globs for block inserts and points. The Make factories
 * return null when the user lacks the required 2D permission. Each GetUI adds buttons, choices,
 * numbers and selection actions. The string names passed to Choices and Number match the private
 * properties of the same names in each class, and selection actions replace BHub.Selection with
 * entities taken from the entity's drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux {
  /// <summary>Entity2 block glob.</summary>
  class Entity2Glob : Glob {
    readonly Entity2 mEnt;

    Entity2Glob(Entity2 ent) : base(ent) { mEnt = ent; }

    /// <summary>Make "instance" of the class.</summary>
    public static Entity2Glob Make(Entity2 ent) {
      // Needs the CAD 2D permission; without it no glob is made.
      if (!Permit.CAD2D)
        return null;
      return new Entity2Glob(ent);
    }

    Drawing2 Dwg => mEnt.Dwg;

    public override void GetUI(List<GElement> set) {
      bool bendLine = mEnt is E2Bendline;
      bool profile = mEnt is E2Profile;
      // With more than 500 entities the same-layer and same-colour selections are offered whether
      // or not the drawing uses several layers or colours.
      bool big = Dwg.Entities.Count > 500;
      // The layer choice needs edit permission and more than one layer, and is hidden for bend
      // lines, profiles and inserts that ignore their own layer.
      if (Permit.Edit2D && Dwg.Layers.Count > 1 && !bendLine && !profile) {
        if (!(mEnt is E2Insert ins && ins.IgnoreInsertLayer))
          Choices(EGTag.Layer, "Layer", "Layers");
      }
      // Because && binds tighter than ||, Delete is offered with edit permission, or in a Boost
      // session for a flat bend line.
      if (Permit.Edit2D || FX.BoostSession && bendLine && ((E2Bendline)mEnt).IsFlatBend) {
        var cmd = Button(EGTag.Delete, Delete);
        cmd.Rank = 50;
      }
      // Everything below needs edit permission.
      if (!Permit.Edit2D)
        return;
      Navigate(GNavigate.EDir.Up, EGTag.ShowDrawing, Dwg);
      if (Dwg.Entities.Count > 1) {
        Navigate(GNavigate.EDir.Prev, EGTag.PrevEnt, () => GotoEnt(-1));
        Navigate(GNavigate.EDir.Next, EGTag.NextEnt, () => GotoEnt(1));
      }
      // Toggle selection is offered only when the selection is not a list, that is, for a single
      // selected entity, and never for bend lines.
      if (!bendLine && !(BHub.Selection is System.Collections.IList))
        Selection(EGTag.ToggleSelection, ToggleSelection);
      if (big || Dwg.MultipleLayersUsed)
        Selection(EGTag.SelectSameLayer, SelectSameLayer);
      if (big || Dwg.MultipleColorsUsed) {
        if (mEnt is E2Pline)
          Selection(EGTag.SelectSameColor, SelectSameColor);
      }
    }

    /// <summary>
    /// Exposes the entity's layer as an index into the drawing's layers; choosing a different layer
    /// resets the entity's colour to Color32.Nil, and choosing the same layer changes nothing.
    /// </summary>
    int Layer {
      get => Dwg.Layers.IndexOf(mEnt.Layer);
      set {
        var v = Dwg.Layers[value];
        if (mEnt.Layer != v) {
          mEnt.Color = Color32.Nil;
          mEnt.Layer = v;
        }
      }
    }

    string[] Layers => Dwg.Layers.Select(a => a.Name).ToArray();

    void Delete() {
      Dwg.Entities.Remove(mEnt);
      BHub.PostClearSelection();
    }

    void GotoEnt(int delta) {
      // Steps delta places from this entity through the drawing's entity list using Wrap with the
      // entity count.
      int ix = Dwg.Entities.IndexOf(mEnt).Wrap(Dwg.Entities.Count, delta);
      BHub.Selection = Dwg.Entities[ix];
    }

    void ToggleSelection() {
      BHub.Selection = Dwg.Entities.Where(a => !a.IsSelected).ToList();
    }

    void SelectSameLayer() {
      BHub.Selection = Dwg.Entities.Where(a => a.Layer == mEnt.Layer);
    }

    void SelectSameColor() {
      BHub.Selection = Dwg.Entities.Where(a => a.Color == mEnt.Color);
    }
  }

  /// <summary>Multiple Entity2 block glob.</summary>
  class EntitiesGlob : Glob {
    readonly Entity2[] mEnts;

    public EntitiesGlob(Entity2[] ents) : base(ents) { mEnts = ents; }

    public override void GetUI(List<GElement> set) {
      // Offered only when the selection is nonempty and smaller than the whole drawing; the
      // drawing is taken from the first entity.
      if (mEnts.Length > 0 && mEnts.Length < mEnts[0].Dwg.Entities.Count)
        Selection(EGTag.ToggleSelection, ToggleEnts);
    }

    void ToggleEnts() {
      BHub.Selection = mEnts[0].Dwg.Entities.Where(a => !mEnts.Contains(a)).ToList();
    }
  }


  class E2InsertGlob : Glob {
    readonly E2Insert mIns;

    E2InsertGlob(E2Insert ins) : base(ins) { mIns = ins; }

    public static E2InsertGlob Make(E2Insert ins) {
      if (!Permit.Edit2D)
        return null;
      return new E2InsertGlob(ins);
    }

    public override void GetUI(List<GElement> set) {
      // Position limits come from the drawing bound widened by InflatedF(2).
      var fb = mIns.Dwg.FullBound.InflatedF(2);
      Button(EGTag.ExplodeBlock, ExplodeBlock);
      using (new Expander(this, EGTag.More, false, null, 55)) {
        Number(EGTag.PositionX, "PosX", fb.XMin, fb.XMax).GangIfSame = true;
        Number(EGTag.PositionY, "PosY", fb.YMin, fb.YMax).GangIfSame = true;
        Number(EGTag.Angle, "Angle", -Angle.DoublePI, Angle.DoublePI, 1, -1, 0, false, mIns);
        Number(EGTag.XScale, "XScale", 0.01, 100, 0.1);
        Number(EGTag.YScale, "YScale", 0.01, 100, 0.1, -1, 0, false, mIns);
      }
      Selection(EGTag.SelectSimilar, SelectSimilar);
      Selection(EGTag.SelectAllBlocks, SelectAllBlocks);
    }

    void ExplodeBlock() {
      mIns.Explode();
      BHub.PostClearSelection();
    }

    void SelectSimilar() {
      BHub.Selection = mIns.Dwg.Entities.OfType<E2Insert>().Where(a => a.Block == mIns.Block);
    }

    void SelectAllBlocks() {
      BHub.Selection = mIns.Dwg.Entities.OfType<E2Insert>();
    }

    double PosX {
      get => mIns.Pt.X;
      set => mIns.Pt = new Point2(value, PosY);
    }
    double PosY {
      get => mIns.Pt.Y;
      set => mIns.Pt = new Point2(PosX, value);
    }
    //
    double XScale {
      get => mIns.XScale;
      set {
        // When X and Y scale were equal before the edit, Y follows X and the Y field on screen is
        // refreshed.
        bool gang = mIns.XScale.EQ(mIns.YScale);
        mIns.XScale = value;
        if (gang) {
          mIns.YScale = value;
          DataToScreen(EGTag.YScale);
        }
      }
    }
  }


  class E2PointGlob : Glob {
    readonly E2Point mPt;

    E2PointGlob(E2Point pt) : base(pt) { mPt = pt; }

    public static E2PointGlob Make(E2Point pt) {
      if (!Permit.Edit2D)
        return null;
      return new E2PointGlob(pt);
    }

    public override void GetUI(List<GElement> set) {
      // Same bound-based position limits as for block inserts.
      var fb = mPt.Dwg.FullBound.InflatedF(2);
      Number(EGTag.PositionX, "PosX", fb.XMin, fb.XMax).GangIfSame = true;
      Number(EGTag.PositionY, "PosY", fb.YMin, fb.YMax).GangIfSame = true;
      Selection(EGTag.SelectAllPoints, SelectPoints);
    }
    public override void GetTips(List<GElement> set) {
      Header(EMode.Point.XL());
      GInfo.Multiple(set, EGTag.Position, mPt.Pt, EGTag.Layer, mPt.Layer.Name);
    }

    double PosX {
      get => mPt.Pt.X;
      set => mPt.Pt = new Point2(value, PosY);
    }
    double PosY {
      get => mPt.Pt.Y;
      set => mPt.Pt = new Point2(PosX, value);
    }

    void SelectPoints() {
      BHub.Selection = mPt.Dwg.Entities.OfType<E2Point>().ToList();
    }
  }
}
