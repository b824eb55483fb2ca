/*
 * Property panel, tooltip and hover overlay for a single bendline. GetTips classifies the bend
 * kind and lists its geometry and tooling. GetUI binds angle, prebend angle, radius, K-factor and
 * bend process to the properties below. OnDraw outlines the bend zone and shows flange sizes where
 * the mouse projects onto the line. The angle and radius setters clear coining when a change makes
 * it impossible and rebuild the panel with Refresh.
 */
#region

#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

#endregion

namespace Flux
{
  [Glob(Draw = true, Mouse = EMouse.Over)]
  internal class E2BendlineGlob : Glob
  {
    private Drawing2 Dwg => mBend.Dwg;

    public E2BendlineGlob(E2Bendline eb) : base(eb)
    {
      mBend = eb;
    }

    public override void GetTips(List<GElement> set)
    {
      var bend = mBend;
      E2Bendline b;
      bool isAnglePos; // true if showing angle is OK
      var thk = Dwg.Owner.Thickness;
      isAnglePos = true;
      b = bend;
      var kind = EBendKind.Normal;
      if (b.IsCoining)
        kind = EBendKind.Coin;
      if (b.IsDoubleSheet)
        kind = EBendKind.DoubleSheet;
      if (b.IsFlatBend)
      {
        isAnglePos = false;
        kind = EBendKind.Flat;
      }
      // The limit is pi minus 0.001, so bends of nearly 180 degrees with radius under 3.01
      // thicknesses count as counter bends, and radius below 0.105 picks the minimum kind.
      if (Math.Abs(b.Angle) > 3.1405926535897932 && mBend.Radius < 3.01 * thk)
      {
        // bend is counter bent
        kind = b.Radius < 0.105 ? EBendKind.CounterMin : EBendKind.Counter;
        isAnglePos = false;
      }
      else
      {
        var d = b.Kind;
        // Curved bendlines override the kind chosen above only when the bend is not counter bent.
        if (d is E2Bendline.EKind.CurvedNFB or E2Bendline.EKind.CurvedWithinBend)
        {
          if (b.Flags.HasFlag(E2Flags.Cageless))
            kind = EBendKind.CylCageless;
          else
            kind = EBendKind.Cyl;
        }
      }

      Header(EGTag.Bendline);
      Info(EGTag.Kind, kind.XL());
      Info(EGTag.Length, b.Pts[0].DistTo(b.Pts.Final()));
      if (isAnglePos)
        Info(EGTag.BendAngle, FX.Env.UseExteriorAngle ? b.Angle : b.InteriorAngle);
      if (b.IsFlatBend)
        Info(EGTag.PrebendAngle, (FX.Env.UseExteriorAngle ? b.PrebendAngle : b.IntPrebendAngle).R2D());
      else
      {
        if (!double.IsNaN(b.Radius))
          Info(EGTag.BendRadius, b.Radius);
        if (!double.IsNaN(b.Deduction))
          Info(EGTag.BendDeduction, b.Deduction);
        if (!double.IsNaN(b.KFactor))
          Info(EGTag.KFactor, b.KFactor.ToS(4));
        Info(EGTag.BendFlatWidth, b.FlatWidth);
      }

      if (b.IsPreBent)
        Info(EGTag.PreBent, true);
      if (b.IsPostBent)
        Info(EGTag.PostBent, true);
      if (Permit.Fold && !b.Airgap.IsNaN())
      {
        Separator(EGTag.Tools);
        Info(EGTag.AirGap, b.Airgap.ToS(3));
      }

      // Punch and die are listed only when no air gap is set, so a bendline shows either air gap
      // or tools, never both.
      if (Permit.Bend && b.Airgap.IsNaN())
      {
        if (!b.PunchName.IsBlank() || !b.DieName.IsBlank())
        {
          Separator(EGTag.Tools);
          if (!b.PunchName.IsBlank())
            Info(EGTag.BPunch, b.PunchName);
          if (!b.DieName.IsBlank())
            Info(EGTag.BDie, b.DieName);
        }
      }

      Separator(EGTag.LineSegment);
      Info(EGTag.From, b.Pts[0]);
      Info(EGTag.To, b.Pts.Final());
      Info("UID", b.UID);
    }

    public override void GetUI(List<GElement> set)
    {
      // Fields are read-only without 2D edit permission, except that a boost session may edit flat
      // bends; the angle stays read-only for flat bends, whose prebend angle is edited instead.
      var ro = !Permit.Edit2D;
      if (FX.BoostSession && mBend.IsFlatBend)
        ro = false;
      Number(EGTag.BendAngle, "Angle", -Math.PI, Math.PI, 1.0, roTest: ro || mBend.IsFlatBend);
      if (mBend.IsFlatBend)
        Number(EGTag.PrebendAngle, "PreBendAngle", -180, 180, 1, roTest: ro);
      Number(EGTag.BendRadius, "Radius", .01, 10000, 0.1, roTest: ro);

      double kmin, kmax;
      // Double-sheet bends accept K-factors from -0.5 to 1.5, other bends from 0.01 to 0.9.
      if (!mBend.IsDoubleSheet)
      {
        kmin = 0.01;
        kmax = 0.9;
      }
      else
      {
        kmin = -.5;
        kmax = 1.5;
      }

      Number(EGTag.KFactor, "KFactor", kmin, kmax, 0.01, FX.Env.UIDecimals, roTest: ro, obj: mBend);
      Choices(EGTag.BendProcess, "BendProc", "BendProcs", true);

      if (!ro)
        Button(EGTag.FlipBendLine, FlipBendline, 828);

      // Turning off undo will prevent the viewport being marked as modified after removing a bend line
      Button(EGTag.Sequencing, DoSequencing, 365).NoUndo = true;

      // Explode is offered only for editable bends whose radius exceeds 3.9 thicknesses.
      if (!ro && mBend.Radius > mBend.Thickness * 3.9)
      {
        var exp = new GExpander(EGTag.ExplodeBendline, null) {ButtonLook = true, NoGang = true};
        set.Add(exp);
        set.Add(new GTextBox(EGTag.BendlineNo, this, "ExplodeCount", 3, 20, 1) {NoGang = true});
        set.Add(new GEndExpander(EGTag.OkCancel, DoExplode, exp) {NoGang = true});
      }

      Selection(EGTag.ToggleBendlines, ToggleBendlines);
      Selection(EGTag.SelectAllBendlines, SelectAllBendlines);
      Selection(EGTag.SelectSameAngleBendlines, SelectSameAngleBendlines);
    }

    public override void OnDraw()
    {
      if (BHub.Selection is System.Collections.IList)
        return;
      Lux.Layer = ELayer.Preview;
      {
        var pts = new List<Point2>();
        // s = -1 and +1 offset the points by half the flat width to each side, perpendicular to
        // the first segment, giving both edges of the bend zone.
        for (var s = -1; s <= 1; s += 2)
        {
          var vec = Vector2.UnitVec(mBend.Pts[0].AngleTo(mBend.Pts[1]) + s * Math.PI / 2);
          pts.AddRange(mBend.Pts.Select(a => a + vec * mBend.FlatWidth / 2));
        }

        Lux.Draw(EDraw.LineSegments, pts);
      }
      Lux.Layer = ELayer.HUD;
      var p1 = mBend.Pts[0];
      var p2 = mBend.Pts.Final();
      var mark = GLMouse.Pos2D;
      var splitPt = mark.SnapToLine(p1, p2);
      var flgAng = p1.AngleTo(p2);
      mBend.GetFlangeSizes(splitPt, out var va, out var vb, out var ga, out var gb);
      var vt = Vector2.Zero;
      // Sizes of 99999 or more are not drawn; the arrow length uses va/vb while the label shows
      // ga/gb scaled to display units.
      if (va < 99999)
      {
        var p3 = splitPt.RadialMove(va, flgAng + Math.PI / 2);
        Lux.Draw(EDraw.LineSegments, new[] {splitPt, p3});
        Lux.Draw(EDraw.Arrows, new[] {splitPt, p3});
        Lux.DrawBillboardText((ga * UI.UnitScale).ToS(3), (Point3) (p3.Midpoint(splitPt) + vt), 16);
      }

      if (vb < 99999)
      {
        var p3 = splitPt.RadialMove(vb, flgAng - Math.PI / 2);
        Lux.Draw(EDraw.LineSegments, new[] {splitPt, p3});
        Lux.Draw(EDraw.Arrows, new[] {splitPt, p3});
        Lux.DrawBillboardText((gb * UI.UnitScale).ToS(3), (Point3) (p3.Midpoint(splitPt) + vt), 16);
      }

      Lux.Layer = ELayer.Back;
    }

    public override void OnMouseOverVM(EMouse em)
    {
      Redraw();
    }

    protected override void OnObjPropChanged(object obj, EProp prop)
    {
      if (prop == EProp.Data)
        Redraw();
    }

    private double Angle
    {
      get
      {
        if (mBend.IsFlatBend)
          return 0;
        return FX.Env.UseExteriorAngle ? mBend.Angle : mBend.InteriorAngle;
      }
      set
      {
        // CanCoin is compared before and after because an angle change can make coining
        // unavailable; coining is then switched off and the panel rebuilt so the process choices
        // update.
        var cancoin = mBend.CanCoin;
        if (FX.Env.UseExteriorAngle)
          mBend.Angle = value;
        else
          mBend.InteriorAngle = value;
        if (cancoin != mBend.CanCoin)
        {
          if (!mBend.CanCoin)
            mBend.IsCoining = false;
          Refresh();
        }
      }
    }

    private int BendProc
    {
      get
      {
        // Values match the BendProcs items: 1 prebent, 2 postbent, 3 coin, 4 flat, 0 none of
        // these; the first flag that is set wins.
        if (mBend.IsPreBent)
          return 1;
        if (mBend.IsPostBent)
          return 2;
        if (mBend.IsCoining)
          return 3;
        if (mBend.IsFlatBend)
          return 4;
        return 0;
      }
      set
      {
        var oldflat = mBend.IsFlatBend;
        mBend.IsPreBent = value == 1;
        mBend.IsPostBent = value == 2;
        mBend.IsCoining = value == 3;
        mBend.IsFlatBend = value == 4;
        // Setting a value clears the other three flags; the panel is rebuilt when entering or
        // leaving flat, since the angle fields differ.
        if (oldflat || value == 4)
          Refresh();
      }
    }

    private List<GChoiceItem> BendProcs
    {
      get
      {
        var a = 4724.XLSplit();
        // isdbl is true when the bend is not double sheet and is passed for the prebent, postbent
        // and flat items, while the coin item takes CanCoin.
        var isdbl = !mBend.IsDoubleSheet;
        List<GChoiceItem> set =
        [
          new GChoiceItem(a[0], 0, true, null),
          new GChoiceItem(a[3], 3, mBend.CanCoin, 4727),
          new GChoiceItem(a[1], 1, isdbl, 4725),
          new GChoiceItem(a[2], 2, isdbl, 4726),
          new GChoiceItem(a[4], 4, isdbl, 2026)
        ];
        return set;
      }
    }

    private int ExplodeCount
    {
      get => mExplodeCount;
      set => mExplodeCount = value;
    }

    private double PreBendAngle
    {
      get => (FX.Env.UseExteriorAngle ? mBend.PrebendAngle : mBend.IntPrebendAngle).R2D();
      set
      {
        if (FX.Env.UseExteriorAngle)
          mBend.PrebendAngle = value.D2R();
        else
          mBend.IntPrebendAngle = value.D2R();
        Refresh();
      }
    }

    private double Radius
    {
      get => mBend.Radius;
      set
      {
        var cancoin = mBend.CanCoin;
        mBend.Radius = value;
        if (cancoin != mBend.CanCoin)
        {
          if (!mBend.CanCoin)
            mBend.IsCoining = false;
          Refresh();
        }
        else
          DataToScreen(EGTag.Deduction);
      }
    }

    private void DoExplode()
    {
      var remain = mExplodeCount.Clamp(3, 30);

      var p1 = mBend.Pts[0];
      var p2 = mBend.Pts.Final();
      var fw = mBend.FlatWidth;
      var fws = fw / (remain - 1);
      var dir = p1.AngleTo(p2) - Math.PI / 2;
      var ang = mBend.Angle / (remain - 1);
      p1 = p1.RadialMove(-fw / 2, dir);
      p2 = p2.RadialMove(-fw / 2, dir);
      for (var s = 0; s < remain; s++)
      {
        var a = s == 0 || s == remain - 1
          // first and last lines have half the angle, exact sum is maintained
          ? ang / 2
          : ang;
        Dwg.Entities.Add(
          new E2Bendline(new[]
          {
            p1,
            p2
          }, a, mBend.Thickness, mBend.Thickness * 2));
        p1 = p1.RadialMove(fws, dir);
        p2 = p2.RadialMove(fws, dir);
      }

      // The original bendline is removed only after all replacements are added.
      Dwg.Entities.Remove(mBend);
      BHub.PostClearSelection();
    }

    private void DoSequencing()
    {
      // Replaces the selection with a sequencing proxy for this drawing.
      BHub.Selection = new BendlineSeqProxy {Dwg = Dwg};
    }

    private void FlipBendline()
    {
      if (mBend.IsFlatBend)
      {
        mBend.PrebendAngle = -mBend.PrebendAngle;
        DataToScreen(EGTag.PrebendAngle);
      }
      else
      {
        mBend.Angle = -mBend.Angle;
        DataToScreen(EGTag.BendAngle);
      }
    }

    private void SelectAllBendlines()
    {
      BHub.Selection = Dwg.Bendlines;
    }

    private void ToggleBendlines()
    {
      // Selects every bendline of the drawing that is not currently selected, inverting the
      // selection among bendlines.
      BHub.Selection = Dwg.Bendlines.Where(a => !a.IsSelected);
    }

    private void SelectSameAngleBendlines()
    {
      // Comparing absolute angles within 0.0001 makes bends of opposite direction count as the
      // same angle.
      var ang = Math.Abs(mBend.Angle);
      BHub.Selection =
        Dwg.Bendlines.Where(a => Math.Abs(a.Angle).EQ(ang, 0.0001)).ToList();
    }

    private readonly E2Bendline mBend;
    /// <summary>
    /// Static, so the explode count is remembered between bendlines.
    /// </summary>
    private static int mExplodeCount = 6;
  }
}
