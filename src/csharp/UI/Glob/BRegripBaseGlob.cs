/*
 * Two globs over a regrip stage: a base that prepares the simulation and draws the target plane,
 * and a derived panel for editing the regrip. On construction the base simulates to Indent_begun
 * unless this regrip is already the simulated stage or a tooltip pick is in progress. Most setters
 * in the derived glob call Snapshot, change the regrip and then call Repose to refresh the panel
 * and redraw the glob and the cell. Grip-surface picking keeps a PickAPlane in mPicker that feeds
 * TargetPlane while the mouse moves and commits on click. StopPicking disposes the picker, both
 * after a commit and on detach.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
   /// <summary>
   /// Glob over a regrip, or a station.
   /// </summary>
   [Glob(Draw = true)]
   class BRegripBaseGlob : BCellGlob
   {
      protected BRegripBaseGlob(BCellTech cell, BCRegrip regrip) : base(cell, regrip)
      {
         mRegrip = regrip;
         if (mTech.SimStage != regrip && !Hub.PickingForTooltip)
         {
            mTech.SimulateTo(mRegrip, EBPhase.Indent_begun);
         }
      }

      protected BCRegrip mRegrip;

      public override void OnDraw()
      {
         mTech.DrawPlaneMarker(mTargetPlane);
      }

      protected E3Plane TargetPlane
      {
         set
         {
            // An unchanged plane returns early, so there is no redraw.
            if (mTargetPlane == value) return;

            mTargetPlane = value;
            Redraw();
         }
      }

      protected void ShowPartOnStn()
      {
         // check stage
         var p = mTech.SimStep.Phase;
         // When the current phase does not have the part on the regrip station for the simulated
         // stage, the simulation moves to Indent_begun.
         if (!p.PartOnRegripStn(mTech.SimStage)) mTech.SimulateTo(EBPhase.Indent_begun);

      }

      protected override void OnTechPropChanged(object sender, EProp prop)
      {
         switch (prop)
         {
            case EProp.Extruder:
               Redraw();
               break;

            case EProp.ResetAll:
               BHub.Selection = Stage;
               break;
         }
      }

      E3Plane? mTargetPlane;
   }

   /// <summary>
   /// Glob over a regrip plan step.
   /// </summary>
   [Glob(Draw = true)]
   class BRegripGlob : BRegripBaseGlob
   {
      /// <summary>
      /// This is static, so the ShiftStation checkbox keeps its value across all regrip globs and
      /// later instances.
      /// </summary>
      static bool _shiftStation = false;
      BRegripGlob(BCRegrip regrip) : base(regrip.Cell, regrip)
      {
         mOp = mRegrip.Op;
      }

      public static BRegripGlob Make(BCRegrip regrip) => new BRegripGlob(regrip);

      bool ShiftStation
      {
         get => _shiftStation;
         set => _shiftStation = value;
      }

      public override void GetTips(List<GElement> set)
      {
         var rp = mRegrip;
         // Each "R" in the NavTag is replaced with the localized regrip label, and developer
         // machines append the UID.
         var tag = rp.NavTag.Replace("R", L._5002.XL()) + (BA.DeveloperMC ? $" #{rp.UID}" : "");

         Header(tag);
         Info("XfmBefore", rp.GripperHoldXfmBefore.ToCS());
         Info("XfmAfter", rp.GripperHoldXfm.ToCS());
         Info("Kind", rp.Flavor);
         // SeqNo counts from zero, so it is shown one-based: SeqNo 0 displays 1.
         Info("Op0", rp.Op0.SeqNo + 1);
         Info("Op", rp.Op.SeqNo + 1);
      }

      protected override void OnDetach()
      {
         StopPicking();
         base.OnDetach();
      }

      public override void GetUI(List<GElement> set)
      {
         // H E A D E R
         Header(L._5002.XL() + " " + mRegrip.NavTag);

         if (mRegrip.DuringBend)
         {
            Button(EGTag.EditBend2, () => BHub.Selection = mRegrip.Op);
         }

         Choices(EGTag.RegripMethod, nameof(Method), nameof(Methods), true, false);

         if (mRegrip.AtClamping)
         {
            CheckBox(EGTag.InsertFirst2, nameof(InsertFirst), L._4247);
            CheckBox(EGTag.ZBeforeX, nameof(ZBeforeX), L._4246);
         }

         if (!mCell.UsingJawGripper)
         {
            Choices(EGTag.SwivelSide, nameof(SwivelSide), nameof(SwivelSides), true, false);
            if (mRegrip.AtStation)
            {
               // Position and angle are editable only for a regrip at the station with a non-jaw
               // gripper.
               NumberPair(EGTag.PartPositionXY, nameof(XPosition), -4000, 4000, 10, 4430, ",",
                  EGTag.YPosition, nameof(YPosition), -4000, 4000, 10, 4430, 1);

               Number(EGTag.Angle, nameof(Angle), -2 * Math.PI, 2 * Math.PI, 5);

               CheckBox(EGTag.ShiftStation, nameof(ShiftStation), L._4405);
               Button("Regrip Dwg", () => mRegrip.GetRegripCupsEngaged(true));
            }
         }

         AddMaskButton(mRegrip, set);  // skip PickPartGrp

         set.Add(MakeHyperlink(mCell, EGTag.Waypoints));
         set.Add(MakeHyperlink(mCell, EGTag.RegripStn));

         // A D V A N C E D
         using (new Expander(this, EGTag.Advanced, false, nameof(BRegripGlob)))
         {
            if (!mCell.UsingJawGripper && mRegrip.AtStation)
               set.Add(new GButton(EGTag.FlipPart, FlipPart) { ToolTip = L._4387 });

            if (!mCell.UsingJawGripper && mRegrip.UsesStation && !mRegrip.PostPickup)
               set.Add(new GButton(EGTag.SetGripSurface, SetGripSurface) { ToolTip = L._4720 });

            // If part was rolled-to-back side
            var t1 = EGTag.DeleteRegrip.XL();
            if (mRegrip.OtherSide) t1 += " (!)";

            // Pre-deposit regrips get no delete button, and " (!)" marks one whose part is on the
            // other side.
            if (!mRegrip.PreDeposit)
               set.Add(new GButton(t1, EGTag.DeleteRegrip, RemoveRegrip));
         }

         Navigate(EDir.Up, EGTag.EditGripper, mCell.GripperBC, 4253);

         AddNavPrevNextStages(set);

         if (mRegrip.UsesStation)
            Navigate(EDir.Down, EGTag.RegripStn, mCell.RegripStns[0], 4254);
      }

      /// <summary>
      /// The regrip method.
      /// </summary>
      public BCRegrip.EFlavor Method
      {
         get => mRegrip.Flavor;
         set
         {
            Snapshot();
            mRegrip.Flavor = value;
            Repose();

            // After the change, a station regrip with a robot stroke error and swivel Off is
            // forced to StrokeY. A during-bend regrip whose op has a stroke error gets the same
            // treatment.
            if (mRegrip.UsesStation && mRegrip.ErrRobotStroke && mRegrip.SwivelSide == BCRegrip.ESwivel.Off)
               mRegrip.SwivelSide = BCRegrip.ESwivel.StrokeY;

            if (mRegrip.DuringBend && mRegrip.SwivelSide == BCRegrip.ESwivel.Off && mRegrip.Op.ErrRobotStroke)
               mRegrip.SwivelSide = BCRegrip.ESwivel.StrokeY;

            var p = value switch
            {
               BCRegrip.EFlavor.NoRegrip => EBPhase.Indent_begun,
               _ => EBPhase.Regrip_Assembly_IN
            };

            // NoRegrip simulates to Indent_begun with 1, and every other method simulates to
            // Regrip_Assembly_IN with 0.
            var target = value == BCRegrip.EFlavor.NoRegrip ? 1 : 0;
            mTech.SimulateTo(mRegrip, p, target);
         }
      }

      /// <summary>
      /// All known regrip methods.
      /// </summary>
      public List<GChoiceItem> Methods
      {
         get
         {
            List<BCRegrip.EFlavor> p = new();

            var s0 = mCell.RegripStns.SafeGet(0);
            var stack0 = mTech.Ops[0].DieHeight;
            var abovedie = 100.0;
            // Without a station, the top Z defaults to 100. The Over_top methods are offered only
            // when the first op's die height passes EQ against it with 0.5.
            if (s0 != null) abovedie = ((BRegripStn)s0.Item).GetZTop(s0);

            if (mRegrip.PostPickup)
            {
               p.AddM(
                  BCRegrip.EFlavor.GripperSideways,
                  BCRegrip.EFlavor.Jaws,
                  BCRegrip.EFlavor.NoRegrip
               );

               if (stack0.EQ(abovedie, 0.5)) p.Add(BCRegrip.EFlavor.Over_top_Pickup);
            }
            else if (mRegrip.PreDeposit)
            {
               p.AddM(
                  BCRegrip.EFlavor.Over_top_Deposit,
                  BCRegrip.EFlavor.Sideways_Deposit
               );
            }
            else
            {
               // A during-bend regrip on the first op (SeqNo 0) or on the last op offers no stand
               // methods.
               var wideStand = !mRegrip.DuringBend || mRegrip.Op.SeqNo != 0;
               if (mRegrip.DuringBend && mRegrip.Op.IsLastOp) wideStand = false;

               if (mCell.UsingJawGripper)
               {
                  p.AddM(BCRegrip.EFlavor.Sideways, BCRegrip.EFlavor.NoRegrip);
                  if (wideStand) p.AddM(BCRegrip.EFlavor.FullStand);
               }
               else
               {
                  // Sideways and Over_top are withheld when this regrip is during a bend and the
                  // previous op also regrips during its bend.
                  var dartset = !mRegrip.DuringBend || !(mRegrip.Op.PrevOp?.RegripDuringBend ?? false);
                  if (dartset)
                  {
                     p.AddM(BCRegrip.EFlavor.Sideways);
                     if (stack0.EQ(abovedie, 0.5)) p.Add(BCRegrip.EFlavor.Over_top);
                  }

                  p.Add(BCRegrip.EFlavor.NoRegrip);

                  if (wideStand) p.AddM(BCRegrip.EFlavor.HalfStand, BCRegrip.EFlavor.FullStand);
               }
            }

            if (!mRegrip.DuringBend)
            {
               var i = mTech.Stages.IndexOf(mRegrip);
               // The check is two stages ahead: a regrip at index 3 removes NoRegrip if stage 5 is
               // a regrip.
               if (mTech.Stages.SafeGet(i + 2) is BCRegrip) p.Remove(BCRegrip.EFlavor.NoRegrip);
            }

            return p.Select(a => new GChoiceItem(a.XL(), a)).ToList();
         }
      }

      public override void OnDraw()
      {
         if (mRegrip.UsesStation)
         {
            var tm = mTech.BMachine;
            // The shift vector runs from a point at X = -TableLength/2, Z = 100, to the
            // part-on-station frame in world coordinates.
            var t1 = new CoordSystem(Geo.P3(-tm.TableLength / 2, 0, 100));
            var t2 = CoordSystem.World * mTech.Model.ToHandleCS * mRegrip.PartOnRegripStnXfm;

            BCellUtil.DrawShiftVector(t1, t2);
            mTech.DrawGripperRings();
         }

         base.OnDraw();
      }

      public override void OnFocused(GElement elem)
      {
         switch (elem.Tag)
         {
            case EGTag.Angle:
            case EGTag.YPosition:
            case EGTag.PartPositionXY:
               ShowPartOnStn();
               break;
         }
      }

      /// <summary>
      /// The angle of the part in the regrip
      /// </summary>
      double Angle
      {
         get => mRegrip.PartOnStnRotate;
         set
         {
            Snapshot();
            mRegrip.PartOnStnRotate = value;
            Repose();
         }
      }

      void Repose()
      {
         Glob.Refresh();
         Redraw();
         mCell.Redraw();
      }

      /// <summary>
      /// Swivel 180 deg
      /// </summary>
      BCRegrip.ESwivel SwivelSide
      {
         get => mRegrip.SwivelSide;
         set => mRegrip.SwivelSide = value;
      }

      /// <summary>
      /// All swiveled stuff
      /// </summary>
      List<GChoiceItem> SwivelSides => new()
      {
         new(BCRegrip.ESwivel.Off),
         new(BCRegrip.ESwivel.StrokeX),
         new(BCRegrip.ESwivel.StrokeXR, enable: !mCell.Tech.BMachine.IsRegripRLocked)
      };

      void FlipPart()
      {
         // could be complicated! Use SetGripSurface instead
         var w = mRegrip.PartOnStnFlipped == 0 ? 1 : 0;
         Snapshot();
         mRegrip.PartOnStnFlipped = w;
         Repose();
      }

      bool InsertFirst
      {
         get => mOp.InsertBeforeBG;
         set
         {
            mOp.SetInsertBeforeBG(value);

            // If it was a config setting, Op's DartSetting now, but its regrip is still FromConfig
            mRegrip.Dirty(EBDirty.BndGrp);
            // Only ZBeforeX is pushed back to the screen because it sits beside InsertFirst under
            // AtClamping.
            mRegrip.Invalidate(EBStatus.Computing);
            Glob.DataToScreen(EGTag.ZBeforeX);
         }
      }

      void RemoveRegrip()
      {
         bool changingPartLightDepLength = false;

         if (mRegrip.PostPickup)
         {
            // A post-pickup regrip is not removed; instead, the pickup's part-flipped flag is
            // toggled.
            mCell.Pickup.PartFlipped = !mCell.Pickup.PartFlipped;
            changingPartLightDepLength = true;
         }
         else
         {
            // Remove it and everying after it
            var tail = mTech.Stages.After(mRegrip).ToList();  // don't use enumerator yield bcz of removing from stage list

            // The tail is copied first because the stage list changes on removal. Following stages
            // get trim dirtied up to and including the next regrip. A deposit met before that
            // regrip triggers the deposit check.
            mCell.Regrips.Remove(mRegrip);
            foreach (var stage in tail)
            {
               stage.IDirty(EBInput.Trim);
               if (stage is BCRegrip) break;  // if we reach the next one, no need to keep going
               if (stage is BCDeposit) changingPartLightDepLength = true;
            }
            mRegrip.Op0.Dirty(EBDirty.BndGrp);
         }

         // Deposits are recomputed only when a deposit may be affected and the sanity check fails.
         if (changingPartLightDepLength && !mCell.SanityCheckDeposits(false))
         {
            mCell.DepositExpert.Recompute("GripXfm");
         }

         mCell.CodeDirty();  // could be online but the operation is removed. Send code.
         BHub.ClearSelection();
      }

      void SetGripSurface()
      {
         if (mPicker == null)
         {
            // Only one picker exists at a time; pressing again while picking does nothing. Every
            // mouse event updates TargetPlane, so the marker follows the cursor, and a click or
            // left-up stores the plane and ends picking.
            mPicker = new PickAPlane(L._4377, (ep, em, p3) =>
            {
               TargetPlane = ep;
               if (em is EMouse.Click1 or EMouse.LeftUp)
               {
                  StopPicking();
                  mRegrip.RegripStnPlane = ep;
                  BHub.ClearSelection();
               }
            });
         }
      }

      void StopPicking()
      {
         if (mPicker != null)
         {
            mPicker.Dispose();
            mPicker = null;
         }
      }

      /// <summary>
      /// Get stored regrip X, Y positions, this is the point where part is held by grip
      /// adjust regrip X position into PartOnStnCenter which has non-zero at table start position
      /// </summary>
      Point3 Center
      {
         // The stored center is moved by half the table length when read and by the negative half
         // when written, so a value set here reads back unchanged.
         get => mRegrip.PartOnStnCenter.Move(mTech.BMachine.TableLength / 2);
         set
         {
            Snapshot();
            mRegrip.PartOnStnCenter = value.Move(-mTech.BMachine.TableLength / 2);
            Repose();
         }
      }

      double XPosition
      {
         get => Center.X.Round();
         set
         {
            // dx is taken before Center changes. With ShiftStation on, every station position
            // shifts by the same amount: moving X from 500 to 520 adds 20 to each.
            var dx = value - Center.X;
            Center = Geo.P3(value, Center.Y, Center.Z);
            if (ShiftStation)
            {
               mRegrip.RegripStnPos = mRegrip.RegripStnPos.Select(a => (float)(a + dx)).ToIArray();
            }
         }
      }

      double YPosition
      {
         get => Center.Y.Round();
         set => Center = Geo.P3(Center.X, value, Center.Z);
      }

      /// <summary>
      /// Get or set BGSideThenFront of the bend operation. This is only for glob
      /// </summary>
      bool ZBeforeX
      {
         get => mOp.BGSideThenFront;
         set
         {
            // Unlike the other setters, this one takes no snapshot and only marks code dirty.
            mOp.BGSideThenFront = value;

            // No snapshot for this. May recDirty and redo the step.
            mTech.Cell.CodeDirty();
         }
      }

      readonly BendOp mOp;
      /// <summary>
      /// This stays null whenever no plane pick is in progress.
      /// </summary>
      PickAPlane mPicker = null;
   }
}
