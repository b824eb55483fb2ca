/*
 * Builds the property panel, hover tips, mouse handling and on-screen feedback for a single trace
 * cut on a contour. The constructor takes a private copy of the bevel data, and each bevel setter
 * writes a fresh clone of that copy back to the cut. GetUI binds controls to the properties below
 * by name, so renaming a property silently breaks its control. Mouse events move the glob between
 * a normal mode (dragging the pierce point) and two picking modes that add or remove cut-condition
 * or chamfer change points. The feedback fields set in OnMouseOverVM and OnMouseOverGElem are only
 * read by OnDraw.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Controls;

namespace Flux
{
   /// <summary>
   /// The mouse flags list the same three events (MoveC, Down, Up) that OnMouseOverVM branches on.
   /// </summary>
   [Glob(
      Draw = true,
      RedrawOnZoom = true,
      Mouse = EMouse.MoveC | EMouse.Down | EMouse.Up)]
   class TraceCutGlob : CutStepGlob
   {
      /// <summary>
      /// Stores the cut together with its step collection and placement, which are used later for
      /// selections and coordinate transforms. Bevelling is allowed only when the machine supports
      /// bevel cutting and the laser page has the Chamfering option set.
      /// </summary>
      public TraceCutGlob(TraceCut pc, IStepCollection tech, FlatArranger.Placement pcmt) : base(pc, tech, pcmt)
      {
         TraceCut cut = pc;
         // The bevel data is cloned, or a new one is created when the cut has none, so that edits
         // change mCut.BD only through the property setters.
         BevelData bd = pc.BD?.Clone() ?? new BevelData();
         bool canBevel = pc.Config.Machine.Cut.BevelCutting && pc.Config.LaserPage.ProcOptions.HasFlag(ELaserProcessOptions.Chamfering);
         mCut = cut;
         mBD = bd;
         miCanBevel = canBevel;
      }
      /// <summary>
      /// Convenience overload that takes the cut, tech and placement from the view model.
      /// </summary>
      public TraceCutGlob(TraceCutVM tvm) : this(tvm.Cut, tvm.Tech, tvm.TechPcmt)
      {
      }
      /// <summary>
      /// Appends panel elements in display order. Every GExpander has a matching GEndExpander with
      /// the same tag, and these pairs must stay balanced. Enabled states are read once at build
      /// time, so they only change when the panel is built again.
      /// </summary>
      public override void GetUI(List<GElement> set)
      {
         // Wraps a vector image under the ui/info path as a tooltip, for example "ApproachLen"
         // gives ".../ApproachLen.vdwg".
         Border GetVecImgToolTip(string name) => UI.GetVecImageWithBorder("wad:ui/info/" + name + ".vdwg");
         set.Add((mCut.IsMacroShape ? new GHeader(EGTag.SpecialShapeCut) : new GHeader(EGTag.PlineCut)));
         AddButtons(set);
         PlineCut pc = mCut as PlineCut;

         bool isStartOnEdge = mCut.StartsOnSheetEdge;
         bool isEndOnEdge = mCut.EndsOnSheetEdge;
         // A cut that starts on the sheet edge has no pierce to choose, so the pierce control is
         // shown but disabled.
         set.Add(new GChoices(EGTag.PierceType, this, nameof(PierceType), nameof(PierceTypes))
         {
            Disabled = isStartOnEdge
         });
         set.Add(new GChoices(EGTag.CutCondition, this, nameof(CutCondition), nameof(CutConditions))
         {
            ToolTip = 2657
         });

         // Only tiny contours offer conversion to a point cut; see ToPointCut.
         if (mCut.IsTinyContour)
         {
            set.Add(new GButton(EGTag.ConvertPlineCutToPt, ToPointCut));
         }

         bool isOpen = mCut.EntityPline.Pline.IsOpen;

         #region Chamfer Settings

         // Chamfer controls appear only when the constructor found both machine and page support.
         if (miCanBevel)
         {
            set.Add(new GExpander(EGTag.ChamferSettings, null) { IsExpanded = false });
            if (isOpen)
            {
               // Open contours take one signed angle: a positive value becomes a top chamfer and a
               // negative one a bottom chamfer (see the ChamferAngle setter). The range is
               // therefore symmetric around zero.
               set.Add(new GTextBox(EGTag.ChamferAngle, this, nameof(ChamferAngle), -0.8726646259971648, 0.8726646259971648, 1)
               {
                  ToolTip = 2664
               }
               );
               set.Add(new GCheckBox(EGTag.FlipBeamOffset, this, nameof(FlipBeamOffset))
               {
                  LabelInFront = true
               });
            }
            else
            {
               // Closed contours edit the top and bottom chamfers separately, and each depth is
               // capped at the sheet thickness.
               set.Add(new GTextBox(EGTag.ChamferAngleTop, this, nameof(ChamferAngleTop), 0, 0.8726646259971648, 1));
               set.Add(new GTextBox(EGTag.ChamferDepthTop, this, nameof(ChamferDepthTop), 0, mCut.Config.Thickness, 0.1));
               set.Add(new GTextBox(EGTag.ChamferAngleBottom, this, nameof(ChamferAngleBottom), 0, 0.8726646259971648, 1));
               set.Add(new GTextBox(EGTag.ChamferDepthBottom, this, nameof(ChamferDepthBottom), 0, mCut.Config.Thickness, 0.1));
               set.Add(new GCheckBox(EGTag.BevelForceVCut, this, nameof(ForceVerticalCut))
               {
                  LabelInFront = true
               });
            }
            set.Add(new GEndExpander(EGTag.ChamferSettings));
         }

         #endregion

         #region Approach & Escape

         // Macro shapes get only approach and escape lengths, without an expander or any radius,
         // angle or escape toggle.
         if (mCut.IsMacroShape)
         {
            set.Add(new GTextBox(EGTag.AppLength, mCut.Settings, nameof(mCut.Settings.AppLength), 0.0, 25.0, 0.1)
            {
               ToolTip = GetVecImgToolTip("ApproachLen")
            });
            set.Add(new GTextBox(EGTag.EscLength, mCut.Settings, nameof(mCut.Settings.EscLength), 0.0, 25.0, 0.1)
            {
               ToolTip = GetVecImgToolTip("EscLen")
            });
         }
         else
         {
            set.Add(new GExpander(EGTag.ApproachSettings, null) { IsExpanded = false });
            set.Add(new GTextBox(EGTag.AppLength, mCut.Settings, nameof(mCut.Settings.AppLength), 0.0, 25.0, 0.1)
            {
               ToolTip = GetVecImgToolTip("ApproachLen")
            });
            set.Add(new GTextBox(EGTag.AppRadius, mCut.Settings, nameof(mCut.Settings.AppRadius), 0.0, 25.0, 0.1));
            set.Add(new GTextBox(EGTag.AppAngle, mCut.Settings, nameof(mCut.Settings.AppAngle), 0.0, 180.0, 1)
            {
               ToolTip = GetVecImgToolTip("ApproachAng")
            });
            // The dimple option binds straight to the PlineCut and is hidden when the cut starts
            // on the edge.
            if (pc != null && !isStartOnEdge)
            {
               set.Add(new GCheckBox(EGTag.Dimple, pc, nameof(PlineCut.TryDimpleApp))
               {
                  LabelInFront = true
               });
            }
            if (isStartOnEdge)
            {
               // A new SkeletonSettings wrapper around the cut serves as the binding source for
               // the slice distance.
               set.Add(new GTextBox(EGTag.SliceMeasureDist, new SkeletonSettings(mCut), nameof(SkeletonSettings.SliceMeasureDist), 1, 999, 1)
               {
                  ToolTip = 6076
               });
            }
            set.Add(new GEndExpander(EGTag.ApproachSettings));
            // When the cut ends on the sheet edge, the escape section opens expanded and has no
            // on/off box, because EscapeOn is forced true in that case.
            if (isEndOnEdge)
            {
               set.Add(new GExpander(EGTag.EscapeSettings, null) { IsExpanded = true });
               set.Add(new GTextBox(EGTag.SliceOvertravel, new SkeletonSettings(mCut), nameof(SkeletonSettings.SliceOvertravel), 1, 999, 1)
               {
                  ToolTip = 6077
               });
               set.Add(new GTextBox(EGTag.EscRadius, mCut.Settings, nameof(mCut.Settings.EscRadius), 0.0, 25.0, 0.1));
               set.Add(new GEndExpander(EGTag.EscapeSettings));
            }
            else
            {
               set.Add(new GExpander(EGTag.EscapeSettings, null) { IsExpanded = false });
               // The value is read once here. The EscapeOn setter calls Refresh after a change,
               // and that keeps these disabled flags current.
               bool escOn = mCut.Settings.EscapeOn;
               set.Add(new GCheckBox(EGTag.EscapeOnOff, this, nameof(EscapeOn))
               {
                  LabelInFront = true
               });
               set.Add(new GTextBox(EGTag.EscLength, mCut.Settings, nameof(mCut.Settings.EscLength), 0.0, 25.0, 0.1)
               {
                  Disabled = !escOn,
                  ToolTip = GetVecImgToolTip("EscLen")
               });
               set.Add(new GTextBox(EGTag.EscRadius, mCut.Settings, nameof(mCut.Settings.EscRadius), 0.0, 25.0, 0.1)
               {
                  Disabled = !escOn
               });
               set.Add(new GTextBox(EGTag.EscAngle, mCut.Settings, nameof(mCut.Settings.EscAngle), 0.0, 180.0, 1)
               {
                  Disabled = !escOn,
                  ToolTip = GetVecImgToolTip("EscAng")
               });
               set.Add(new GEndExpander(EGTag.EscapeSettings));

               #region Microjoint

               set.Add(new GExpander(EGTag.WirejointSettings, null));
               set.Add(new GCheckBox(EGTag.WirejointOnOff, this, nameof(EndJoint))
               {
                  LabelInFront = true,
                  ToolTip = 2650
               });
               // Cuts that are not PlineCuts, and PlineCuts whose microjoint type is not Nano,
               // edit a width. Nano joints edit a stability value in the range -1 to 1 instead.
               if (pc == null || pc.MJType != Sheaf.EMicrojointType.Nano)
               {
                  set.Add(new GTextBox(EGTag.WirejointWidth, this, nameof(WirejointWidth), 0.0, 25.0, 0.1)
                  {
                     Disabled = !mCut.EndJoint,
                     ToolTip = 2651
                  });
               }
               else
               {
                  set.Add(new GTextBox(EGTag.NanojointStability, this, nameof(NanojointStability), -1, 1, 1)
                  {
                     Disabled = !mCut.EndJoint
                  });
               }
               set.Add(new GEndExpander(EGTag.WirejointSettings));

               #endregion

            }
         }

         #endregion

         // The advanced section binds to PlineCut members through casts, so it is built only when
         // mCut is a PlineCut.
         if (pc != null)
         {
            Pline p = pc.EntityPline.Pline;

            set.Add(new GExpander(EGTag.Advanced, null));

            #region PieStrategy + PieWaitTime

            // The pie options apply only to machines whose control type or name starts with the
            // prefixes tested here, and only to pie slug-out cuts or inner circles.
            if (mCut.Config.Machine.ControlType.StartsWithIC("SIN") || mCut.Config.Machine.Name.StartsWithIC("L99"))
            {
               if (pc.PieSlugout || p.IsCircle && !p.IsOuter)
               {
                  set.Add(new GCheckBox(EGTag.UsePieStrategy, mCut.Settings, nameof(mCut.Settings.UsePieStrategy))
                  {
                     LabelInFront = true
                  });
                  set.Add(new GTextBox(EGTag.PieWaitTime, mCut.Settings, nameof(mCut.Settings.PieWaitTime), 0.0, 10.0, 0.1));
               }
            }

            #endregion

            #region Dynamics + Link + Beamoffset

            set.Add(new GChoices(EGTag.Acceleration, this, nameof(Acceleration), null));
            set.Add(new GChoices(EGTag.Dynamics, this, nameof(Dynamics), null));
            // Beam offset is offered only for closed contours.
            if (p.IsClosed)
            {
               set.Add(new GChoices(EGTag.BeamOffset, this, nameof(BeamOffset), null));
            }

            #endregion

            #region Alt-Cut

            // Clicking this button enters cut-condition picking mode. The cut is deselected and
            // the chamfer picking button is disabled, so only one picking mode can be active at a
            // time.
            mClickCCBtn = new GExpander(EGTag.ClickCutCondition, () =>
            {
               mCut.IsSelected = false;
               meActionMode = EActionMode.CC;
               Enable(EGTag.EditChamferSettings, false);
               GlobHost.ShowPrompt(6324.XL());
            })
            {
               ButtonLook = true,
               NoGang = true,
               ToolTip = 2652
            };
            set.Add(mClickCCBtn);
            set.Add(new GChoices(EGTag.AltCutCondition, this, nameof(AltCutConditionIndex), nameof(CutConditions))
            {
               NoGang = true
            });
            set.Add(new GTextBox(EGTag.CornerOffset, this, nameof(CornerOffset), 0.1, 2000, 1)
            {
               NoGang = true,
               ToolTip = 2653
            });
            // Done leaves picking mode by clearing the prompt, reselecting the cut and re-enabling
            // the chamfer button. It is linked to mClickCCBtn as the expander it closes.
            set.Add(new GEndExpander(EGTag.Done, () =>
            {
               GlobHost.ShowPrompt(null);
               mCut.IsSelected = true;
               meActionMode = EActionMode.None;
               Enable(EGTag.EditChamferSettings, true);
            }, mClickCCBtn)
            {
               NoGang = true
            });

            #endregion

            #region Alt-Beveling

            // Alternate bevelling needs a closed contour with a bevel that is not straight and has
            // only one chamfer.
            if (!isOpen)
            {
               if (!mBD.IsStraightCut)
               {
                  if (mBD.HasOnlyOneChamfer)
                  {
                     // Each panel build resets the alternate angle to the size of the current
                     // single chamfer angle. For example, -0.3 becomes 0.3, because the alternate
                     // angle is kept as a magnitude.
                     AltChamferAngle = Math.Abs(mBD.OneBevelAngle);
                     mClickChamferBtn = new GExpander(EGTag.EditChamferSettings, () =>
                     {
                        mCut.IsSelected = false;
                        meActionMode = EActionMode.Chamfer;
                        Enable(EGTag.ClickCutCondition, false);
                        GlobHost.ShowPrompt(2665.XL());
                        // The redraw is needed because OnDraw marks the contour start while
                        // chamfer mode is active.
                        Redraw();
                     })
                     {
                        ButtonLook = true,
                        NoGang = true,
                        ToolTip = 2666
                     };
                     set.Add(mClickChamferBtn);
                     set.Add(new GTextBox(EGTag.ChamferAngle, this, nameof(AltChamferAngle), 0, 0.8726646259971648, 1));
                     set.Add(new GCheckBox(EGTag.ContinuousChamferTransition, this, nameof(ContinuousChamferTransition))
                     {
                        LabelInFront = true
                     });
                     set.Add(new GTextBox(EGTag.CornerOffset, this, nameof(ChamferOffsetFromCorner), 0.1, 2000, 1)
                     {
                        NoGang = true,
                        ToolTip = 2653
                     });
                     set.Add(new GEndExpander(EGTag.Done, () =>
                     {
                        GlobHost.ShowPrompt(null);
                        mCut.IsSelected = true;
                        meActionMode = EActionMode.None;
                        Enable(EGTag.ClickCutCondition, true);
                        Redraw();
                     }, mClickChamferBtn)
                     {
                        NoGang = true
                     });
                  }
               }
            }

            #endregion

            set.Add(new GEndExpander(EGTag.Advanced));
         }

         // The selection shortcuts follow the same conditions as the contour itself: open-contour
         // selection appears only for open contours, tiny selection only for tiny contours, and
         // inner selection only for non-outer contours.
         set.Add(new GSelection(EGTag.SelectSimilar,
              SelectSimilarPlineCuts)
         {
            ToolTip = 2638
         });

         if (mCut.EntityPline.Pline.IsOpen)
         {
            set.Add(new GSelection(EGTag.SelectAllOpenPlineCuts,
                 SelectAllOpenPlineCuts));
         }
         if (mCut.IsTinyContour)
         {
            set.Add(new GSelection(EGTag.SelectAllTinyPlineCuts,
                 SelectallTinyPlineCuts));
         }
         if (!mCut.EntityPline.Pline.IsOuter)
         {
            set.Add(new GSelection(EGTag.SelectAllInner,
                 SelectAllInner));
         }
         set.Add(new GSelection(EGTag.SelectAllPlineCuts,
              SelectAllPlineCuts));
         AddContourNavigation(set);

         // Navigation to scrap tooling appears only when the PlineCut has a scrap step; see
         // EditScrapTooling.
         if (pc?.Scrap != null)
         {
            set.Add(new GNavigate(GNavigate.EDir.Down, EGTag.EditScrapTooling, EditScrapTooling));
         }
      }
      /// <summary>
      /// Fills the hover tip with read-only values. The escape, microjoint and chamfer groups
      /// appear only when they are active on the cut.
      /// </summary>
      public override void GetTips(List<GElement> set)
      {
         // The header tag is picked by casting one of two numbers, chosen by IsMacroShape.
         set.Add(new GHeader((EGTag)(mCut.IsMacroShape ? 493 : 492)));
         GInfo.Multiple(set, EGTag.PierceType, mCut.Pierce, EGTag.CutCondition, mCut.CC.Name, EGTag.CutLength, mCut.CutLength);
         set.Add(new GHeader(EGTag.ApproachSettings));
         GInfo.Multiple(set, EGTag.AppLength, mCut.Settings.AppLength, EGTag.AppRadius, mCut.Settings.AppRadius, EGTag.AppAngle, mCut.Settings.AppAngle.ToS(1) + "°");
         if (mCut.Settings.EscapeOn)
         {
            set.Add(new GHeader(EGTag.EscapeSettings));
            GInfo.Multiple(set, EGTag.EscLength, mCut.Settings.EscLength, EGTag.EscRadius, mCut.Settings.EscRadius, EGTag.EscAngle, mCut.Settings.EscAngle.ToS(1) + "°");
         }
         if (EndJoint)
         {
            set.Add(new GHeader(EGTag.WirejointSettings));
            // The microjoint values are read through a CutCAMSettings wrapper built for the cut.
            CutCAMSettings settings = new CutCAMSettings(mCut);
            if (mCut is PlineCut pc)
            {
               Sheaf.EMicrojointType type = pc.MJType;
               set.Add(new GInfo(EGTag.MicrojointType, type.XL()));

               // Auto and Normal show a width. If the laser page then resolves the effective type
               // to Nano, an extra note is added whose text depends on whether the cut condition
               // is standard. An explicit Nano type shows stability instead.
               if (type == Sheaf.EMicrojointType.Auto || type == Sheaf.EMicrojointType.Normal)
               {
                  set.Add(new GInfo(EGTag.WirejointWidth, settings.WirejointWidth));
                  if (settings.EffectiveMicrojointType(pc.Config.LaserPage) == Sheaf.EMicrojointType.Nano)
                  {
                     set.Add(new GInfo("", pc.CC.IsStdCC ? 6438.XL() : 6439.XL()));
                  }
               }
               else if (type == Sheaf.EMicrojointType.Nano)
               {
                  set.Add(new GInfo(EGTag.NanojointStability, settings.NanoJointStability));
               }
            }
            else
            {
               set.Add(new GInfo(EGTag.WirejointWidth, settings.WirejointWidth));
            }
         }
         if (miCanBevel && mCut.HasBevel)
         {
            set.Add(new GHeader(EGTag.ChamferSettings));
            if (mCut.EntityPline.Pline.IsOpen)
            {
               GInfo.Multiple(set, EGTag.ChamferAngle);
            }
            else
            {
               // Depths are stored as fractions of the thickness, so they are multiplied back for
               // display. For example, HTop 0.25 on a sheet 8 thick shows a depth of 2.
               GInfo.Multiple(set, EGTag.ChamferAngleTop, mCut.BD.AngleTop.R2D().ToS() + "°",
                  EGTag.ChamferDepthTop, mCut.BD.HTop * mCut.Config.Thickness,
                  EGTag.ChamferAngleBottom, mCut.BD.AngleBottom.R2D().ToS() + "°",
                  EGTag.ChamferDepthBottom, mCut.BD.HBottom * mCut.Config.Thickness);
            }
         }
      }
      /// <summary>
      /// In a picking mode, Up commits an add or remove and MoveC updates the hover marker, and the
      /// event is always marked handled. Outside picking mode, cuts that start on the sheet edge
      /// are ignored, and otherwise the pierce point can be hovered or dragged.
      /// </summary>
      public override void OnMouseOverVM(EMouse em)
      {
         if (meActionMode != EActionMode.None)
         {
            // The change point is worked out for every event, but it is applied only on Up and
            // shown only on MoveC.
            ChangePoint resp = GetActionChangePoint();
            if (em == EMouse.Up)
            {
               // Change points exist only on PlineCuts, so other cuts return before the event is
               // marked handled.
               if (!(mCut is PlineCut pc))
               {
                  return;
               }
               switch (resp.Type)
               {
                  case EActionPoint.Add:
                  case EActionPoint.AddOffset:

                     if (meActionMode == EActionMode.CC)
                     {
                        // Clicking where the alternate condition already applies inserts a change
                        // back to the cut's own condition, so repeated clicks alternate between
                        // the two.
                        int targetCC = pc.GetCCAt(resp.Lie);
                        int ccId = AltCutConditionId == targetCC ? mCut.CCId : AltCutConditionId;
                        pc.AddCCChange(new PlineCut.CCChange(resp.Lie, ccId));
                     }
                     else
                     {
                        // A continuous transition is kept only on a straight segment of a
                        // non-circular contour. In every other case the change point is added with
                        // sameCC false.
                        var sameCC = ContinuousChamferTransition;
                        if (sameCC)
                        {
                           //Keep the continuous transition only on straight segments of a contour that is not a circle
                           Pline workingPl = pc.EntityPline.Pline;
                           if (workingPl[(int)resp.Lie].IsCurved || workingPl.IsCircle)
                              sameCC = false;
                        }
                        pc.AddBevelChangePoint(new PlineCut.BevelChangePoint(resp.Lie, AltChamferAngle,
                           sameCC));
                     }
                     break;
                  case EActionPoint.Remove:
                     if (meActionMode == EActionMode.CC)
                     {
                        // Removal matches the existing point by its lie, passed as a float.
                        pc.RemoveCCChange((float)resp.Lie);
                     }
                     else
                     {
                        pc.RemoveBevelChangePoint((float)resp.Lie);
                     }
                     break;
               }
            }
            else if (em == EMouse.MoveC)
            {
               switch (resp.Type)
               {
                  case EActionPoint.None:
                     // The cursor left every pick target, so the marker is cleared and a redraw
                     // happens only if one was shown.
                     if (!mPtFeedback.IsNil)
                     {
                        mPtFeedback = Point2.Nil;
                        Redraw();
                     }
                     break;
                  case EActionPoint.Remove:
                     mPtFeedback = resp.Pt;
                     if (mTechPcmt != null)
                     {
                        // Change points are computed in part coordinates, and the placement
                        // transform moves the marker to where the part sits on the sheet.
                        mPtFeedback *= mTechPcmt.Xfm;
                     }
                     mMarker = EMarker2D.Cross;
                     mPromptText = null;
                     Redraw();
                     break;
                  case EActionPoint.AddOffset:
                     mPtFeedback = resp.Pt;
                     if (mTechPcmt != null)
                     {
                        mPtFeedback *= mTechPcmt.Xfm;
                     }
                     mMarker = EMarker2D.FilledSquare;
                     // At an offset-from-corner point, the prompt shows the offset for the current
                     // mode, scaled to UI units and rounded to the UI precision.
                     mPromptText = 6058.XL() + " " + ((meActionMode == EActionMode.CC ? CornerOffset : ChamferOffsetFromCorner) * UI.UnitScale).ToS(UI.UnitPrecision);
                     Redraw();
                     break;
                  case EActionPoint.Add:
                     mPtFeedback = resp.Pt;
                     if (mTechPcmt != null)
                     {
                        mPtFeedback *= mTechPcmt.Xfm;
                     }
                     mMarker = EMarker2D.FilledSquare;
                     mPromptText = null;
                     Redraw();
                     break;
               }
            }
            GLMouse.Handled = true;
         }
         else
         {
            // Edge-start cuts have no pierce point, so non-picking hover does nothing for them.
            if (mCut.StartsOnSheetEdge)
               return;

            mMarker = EMarker2D.AngleCross;
            if (em == EMouse.Down)
            {
               EActionPoints cmd = GetActionPoint();
               if (cmd == EActionPoints.Pierce)
               {
                  mPtFeedback = Point2.Nil;
                  // Creating the dragger hands the pierce-point drag to PiercePointDragger, and
                  // the marker is cleared first.
                  new PiercePointDragger(mCut, mTech, mTechPcmt);
                  GLMouse.Handled = true;
                  Redraw();
               }
            }
            else if (em == EMouse.MoveC)
            {
               EActionPoints cmd = GetActionPoint();
               if (cmd == EActionPoints.Pierce)
               {
                  // The approach marker is recomputed and redrawn whenever the feedback point
                  // differs from the first trace point.
                  if (!mPtFeedback.Equals(mCut.Trace0.P1))
                  {
                     mPtFeedback = mCut.ApproachBase;
                     // The normal rotated by a quarter turn gives the contour direction at the
                     // start lie, which orients the angle-cross marker.
                     mFeedbackAngle = mCut.EntityPline.Pline.GetNormalAt(mCut.StartLie).Rotated(Math.PI / 2);
                     if (mTechPcmt != null)
                     {
                        mPtFeedback *= mTechPcmt.Xfm;
                        mFeedbackAngle *= mTechPcmt.Xfm;
                     }
                     Redraw();
                  }
               }
               else
               {
                  if (!mPtFeedback.IsNil)
                  {
                     mPtFeedback = Point2.Nil;
                     Redraw();
                  }
               }
            }
         }
      }
      /// <summary>
      /// Draws a start marker in chamfer mode, then the hover marker and prompt, then a preview of
      /// the bevel offset for open contours. Everything after the start marker is skipped while the
      /// mouse is dragging.
      /// </summary>
      public override void OnDraw()
      {
         if (meActionMode == EActionMode.Chamfer)
         {
            // This marks the contour start point, which is drawn in part coordinates without the
            // placement transform.
            Lux.Layer = ELayer.AuxMarks2;
            Lux.DrawPointMarker(mCut.EntityPline.Pline.P1, 12, float.MaxValue);
         }
         if (GLMouse.IsDragging)
         {
            return;
         }
         if (!mPtFeedback.IsNil)
         {
            if (meActionMode != EActionMode.None)
            {
               Lux.Layer = ELayer.MouseCursor;
               // The marker size is 2 divided by pixels per millimetre, so it stays the same on
               // screen at any zoom.
               Lux.DrawMarker(mMarker, new CoordSystem(mPtFeedback.ToPoint3()), 2 / Lux.UIScene.PixelsPerMM, false);
               if (!mPromptText.IsBlank())
               {
                  const double fontSz = 15;
                  double ppmm = Lux.UIScene.PixelsPerMM;
                  // The text is shifted left by a rough half of its width and down by part of the
                  // font size. For example, 10 characters give (10·15·0.25+3)=40.5 pixels left and
                  // (15·0.4+3)=9 pixels down, converted to millimetres.
                  double offset = (mPromptText.Length * fontSz * 0.25 + 3) / ppmm;
                  double yori = (fontSz * 0.4 + 3) / ppmm;
                  Lux.DrawBillboardText(mPromptText, mPtFeedback.Move(-offset, -yori), (float)fontSz);
               }
            }
            else
            {
               // For edge-start cuts the feedback point comes from OnMouseOverGElem and is drawn
               // as a circle. Otherwise it is the pierce point, drawn as an angle cross along
               // mFeedbackAngle.
               if (mCut.StartsOnSheetEdge)
               {
                  Lux.Layer = ELayer.SelectionMarks;
                  Lux.DrawPointMarker(mPtFeedback, 16, float.MaxValue, EPointMarker2D.Circle);
               }
               else
               {
                  Lux.Layer = ELayer.MouseCursor;
                  Lux.DrawMarker(EMarker2D.AngleCross, new CoordSystem(
                     mPtFeedback.ToPoint3(),
                     (mPtFeedback + mFeedbackAngle).ToPoint3(),
                     (mPtFeedback + mFeedbackAngle.Rotated(Math.PI / 2)).ToPoint3()),
                     2 / Lux.UIScene.PixelsPerMM, false);
               }
            }
         }

         #region Bevel preview
         if (miCanBevel)
         {
            if (mCut.EntityPline.Pline.IsOpen)
            {
               if (!mBD.IsStraightCut)
               {
                  // The preview offset is the horizontal run of the bevel across the thickness
                  // plus the beam offset for open contours. For example, thickness 10 with
                  // tan(angle)=0.5 gives 5 plus the beam offset, and a negative angle makes the
                  // first term negative.
                  double toffset = (mCut.Config.Thickness * Math.Tan(mBD.OneBevelAngle)) +
                     mBD.GetBeamOffsetForOpenContour(mCut.CC.KerfWidth);

                  Lux.Layer = ELayer.Inactive1;
                  double offset = toffset;
                  var op = mCut.EntityPline.Pline.Clone();
                  // The clone is reversed when open plines are cut backwards, so the offset side
                  // follows the cutting direction.
                  if (mCut.Settings.BackCutOpenPlines)
                  {
                     op.Reverse();
                  }
                  // Whether the offset intersects itself is reported but not used.
                  var bp = op.OffsetLoopy(offset, out bool bIsSelfIntersecting);
                  if (mTechPcmt != null)
                  {
                     bp = bp.Xformed(mTechPcmt.Xfm);
                  }
                  Lux.DrawPline(bp);
               }
            }
         }
         #endregion
      }
      /// <summary>
      /// For edge-start cuts in normal mode, hovering the slice distance box marks the cut's start
      /// point, and hovering any other element clears the mark.
      /// </summary>
      public override void OnMouseOverGElem(GElement elem)
      {
         if (mCut.StartsOnSheetEdge)
         {
            if (meActionMode == EActionMode.None)
            {
               if (elem.Tag == EGTag.SliceMeasureDist)
               {
                  mPtFeedback = mCut.Start;
                  if (mTechPcmt != null)
                  {
                     mPtFeedback *= mTechPcmt.Xfm;
                  }
               }
               else
               {
                  mPtFeedback = Point2.Nil;
               }
               Redraw();
            }
         }
      }
      //UI Properties
      int AltCutConditionIndex
      {
         get
         {
            // On first read, the alternate index defaults to the first cut condition that differs
            // from the current one. For example, if the current index is 0, the default is 1. If
            // only one condition exists, the value stays -1.
            int cci = CutCondition;
            if (mAltCC == -1)
            {
               for (int i = 0; i < CutConditions.Length; i++)
               {
                  if (i != cci)
                  {
                     mAltCC = i;
                     break;
                  }
               }
            }
            return mAltCC;
         }
         set
         {
            mAltCC = value;
         }
      }
      /// <summary>
      /// Maps the index to an Id by filtering the page conditions to cut kinds, the same filtering
      /// used by CutCondition.
      /// </summary>
      int AltCutConditionId => mCut.Config.LaserPage.Conds.Where(a => a.Kind == LaserCondition.EKind.kind_cut).ElementAt(AltCutConditionIndex).Id;

      /// <summary>
      /// These three properties cast mCut to PlineCut without checking, and GetUI shows their
      /// controls only when that cast succeeds.
      /// </summary>
      PlineCut.EBeamOffset BeamOffset
      {
         get => (mCut as PlineCut).BeamOffset;
         set => (mCut as PlineCut).BeamOffset = value;
      }
      Sheaf.ELevel Acceleration
      {
         get => (mCut as PlineCut).Acceleration;
         set => (mCut as PlineCut).Acceleration = value;
      }
      Sheaf.ELevel Dynamics
      {
         get => (mCut as PlineCut).Dynamics;
         set => (mCut as PlineCut).Dynamics = value;
      }
      /// <summary>
      /// The corner offset is local to this glob and starts at 5; see mCornerOffset.
      /// </summary>
      double CornerOffset
      {
         get => mCornerOffset;
         set => mCornerOffset = value;
      }
      /// <summary>
      /// This value starts at 0. In chamfer mode, an offset of 0 makes r zero in
      /// GetActionChangePoint, so the offset points fall on the segment ends.
      /// </summary>
      double ChamferOffsetFromCorner
      {
         get;
         set;
      }
      int CutCondition
      {
         // The index of the cut's condition among cut-kind conditions, or -1 if it is not among
         // them.
         get => mCut.Config.LaserPage.Conds.Where(a => a.Kind == LaserCondition.EKind.kind_cut).ToList().FindIndex(a => a.Id == mCut.CC.Id);
         set
         {
            int val = mCut.Config.LaserPage.Conds.Where(a => a.Kind == LaserCondition.EKind.kind_cut).ElementAt(value).Id;
            if (mCut.CCId != val)
            {
               mCut.CCId = val;
               // The refresh is posted to run later and is skipped for the second and later globs
               // of a gang edit.
               if (!GangSecond)
               {
                  BA.Post(() =>
                  {
                     Refresh();
                  });
               }
            }
         }
      }
      string[] CutConditions => mCut.Config.LaserPage.XLatedCutConditionNames;
      float ChamferAngleTop
      {
         get => mBD.AngleTop;
         // Each bevel setter edits the private copy and then gives the cut a new clone, so the cut
         // never holds mBD itself.
         set
         {
            mBD.AngleTop = value;
            mCut.BD = mBD.Clone();
         }
      }
      float ChamferAngleBottom
      {
         get => mBD.AngleBottom;
         set
         {
            mBD.AngleBottom = value;
            mCut.BD = mBD.Clone();
         }
      }
      float ChamferDepthTop
      {
         // The depth is shown as a length but stored as a fraction of thickness. For example,
         // setting 2 on a sheet 8 thick stores HTop 0.25.
         get => mBD.HTop * (float)mCut.Config.Thickness;
         set
         {
            mBD.HTop = (float)(value / mCut.Config.Thickness);
            mCut.BD = mBD.Clone();
         }
      }
      float ChamferDepthBottom
      {
         get => mBD.HBottom * (float)mCut.Config.Thickness;
         set
         {
            mBD.HBottom = (float)(value / mCut.Config.Thickness);
            mCut.BD = mBD.Clone();
         }
      }
      bool ForceVerticalCut
      {
         get => mBD.ForceVerticalCut;
         set
         {
            mBD.ForceVerticalCut = value;
            mCut.BD = mBD.Clone();
         }
      }
      float ChamferAngle
      {
         // A top depth above zero means the single chamfer is on top, and it is reported as
         // positive. Otherwise the bottom angle is reported as negative.
         get => mBD.HTop > 0 ? mBD.AngleTop : -mBD.AngleBottom;
         set
         {
            // A positive value puts a full-height chamfer on top and clears the bottom, and any
            // other value does the reverse. For example, -0.2 gives HBottom 1, AngleBottom 0.2,
            // and zero for both top fields. Zero itself takes the else branch.
            if (value > 0)
            {
               mBD.HTop = 1;
               mBD.AngleTop = value;
               mBD.HBottom = 0;
               mBD.AngleBottom = 0;
            }
            else
            {
               mBD.HBottom = 1;
               mBD.AngleBottom = -value;
               mBD.HTop = 0;
               mBD.AngleTop = 0;
            }
            mCut.BD = mBD.Clone();
            Redraw();
         }
      }
      bool FlipBeamOffset
      {
         get => mBD.FlipBeamOffset;
         set
         {
            mBD.FlipBeamOffset = value;
            mCut.BD = mBD.Clone();
            Redraw();
         }
      }
      float AltChamferAngle
      {
         get;
         set;
      }
      bool ContinuousChamferTransition
      {
         get;
         set;
      }
      //Expander Click Actions
      void EditScrapTooling()
      {
         // Moves the selection to the scrap step, using the same tech and placement.
         if (mCut is PlineCut pc && pc.Scrap != null)
         {
            BHub.Selection = new CutStepInstance(pc.Scrap, mTech, mTechPcmt);
         }
      }
      //UI Properties
      bool EndJoint
      {
         get
         {
            return mCut.EndJoint;
         }
         set
         {
            // Nothing happens unless the value actually changes. Turning the joint on also
            // unscraps the entity, then the panel refreshes and the action is logged.
            if (mCut.EndJoint != value)
            {
               mCut.EndJoint = value;
               if (value)
               {
                  mTech.Unscrap(mCut.EntityPline);
               }
               Refresh();
               ValdanoAnalytics.UserAction(mCut.EndJoint ? ValdanoAnalytics.EUserAction.AddWirejoint : ValdanoAnalytics.EUserAction.RemoveWirejoint, Layout.Current, 0);
            }
         }
      }
      bool EscapeOn
      {
         get
         {
            // A cut ending on the sheet edge always reports escape as on, and the setter ignores
            // changes for such a cut.
            return mCut.Settings.EscapeOn || mCut.EndsOnSheetEdge;
         }
         set
         {
            if (!mCut.EndsOnSheetEdge && mCut.Settings.EscapeOn != value)
            {
               mCut.Settings.EscapeOn = value;
               Refresh();
            }
         }
      }
      float WirejointWidth
      {
         get
         {
            // Width and stability are read and written through a new CutCAMSettings wrapper around
            // the cut on each access.
            return new CutCAMSettings(mCut).WirejointWidth;
         }
         set
         {
            CutCAMSettings settings = new CutCAMSettings(mCut);
            // The value is written and logged only when EQ reports that it differs from the
            // current one.
            if (!settings.WirejointWidth.EQ(value))
            {
               settings.WirejointWidth = value;
               ValdanoAnalytics.UserAction(ValdanoAnalytics.EUserAction.UpdateMicrojoints, Layout.Current, 0);
            }
         }
      }
      int NanojointStability
      {
         get
         {
            return new CutCAMSettings(mCut).NanoJointStability;
         }
         set
         {
            CutCAMSettings settings = new CutCAMSettings(mCut);
            if (settings.NanoJointStability != value)
            {
               settings.NanoJointStability = value;
               ValdanoAnalytics.UserAction(ValdanoAnalytics.EUserAction.UpdateNanojoints, Layout.Current, 0);
            }
         }
      }

      //Editable feedback on ocntour
      struct ChangePoint
      {
         /// <summary>
         /// A candidate point under the mouse. Lie is a segment index plus a fraction within that
         /// segment, counted from the start of the contour.
         /// </summary>
         public EActionPoint Type;
         public Point2 Pt;
         public double Lie;
         public ChangePoint(EActionPoint type, Point2 pt, double lie)
         {
            Type = type;
            Pt = pt;
            Lie = lie;
         }
      }
      /// <summary>
      /// Picking mode: None is normal editing, CC picks cut-condition change points, and Chamfer
      /// picks bevel change points.
      /// </summary>
      enum EActionMode
      {
         None,
         CC, //Alt-Cutcond
         Chamfer, //Alt-Chamfer
      }
      /// <summary>
      /// What a click at the picked point would do. None is the default value, and
      /// GetActionChangePoint returns it when nothing is in reach.
      /// </summary>
      enum EActionPoint
      {
         None,
         Add,
         AddOffset,
         Remove
      }
      /// <summary>
      /// Reports whether the mouse is on the pierce point or the approach path of a closed contour.
      /// The result is None during a picking mode or a drag.
      /// </summary>
      EActionPoints GetActionPoint()
      {
         if (meActionMode != EActionMode.None)
         {
            return EActionPoints.None;
         }
         if (GLMouse.IsDragging)
         {
            return EActionPoints.None;
         }
         Point2 ptMouse = GLMouse.Pos2D;

         if (mTechPcmt != null)
         {
            // The mouse position is brought into part coordinates, the inverse of the transform
            // applied to the feedback markers.
            ptMouse *= mTechPcmt.InvXfm;
         }

         if (mCut.EntityPline.Pline.IsClosed)
         {
            if (mCut.Trace0.P1.DistTo(ptMouse) < FX.PickBoxF)
            {
               return EActionPoints.Pierce;
            }

            if (mCut.TD0.AppProfile != null)
            {
               foreach (Segment seg in mCut.TD0.AppProfile.Segs)
               {
                  if (seg.DistTo(ptMouse) < FX.PickBoxF)
                  {
                     return EActionPoints.Pierce;
                  }
               }
            }
         }
         return EActionPoints.None;
      }
      enum EActionPoints
      {
         None,
         Pierce,
      }
      /// <summary>
      /// Filled on first use and reused afterwards.
      /// </summary>
      List<ValueTuple<Point2, int>> _ChangeMarkers = null;
      /// <summary>
      /// Collects candidate chamfer change spots as pairs of a point and a segment index. These are
      /// drawing points for which the contour's Contains returns 0, with their closest segment, and
      /// intersections of the contour with line entities in the same drawing.
      /// </summary>
      IEnumerable<ValueTuple<Point2, int>> GetChamferChangeMarkers(PlineCut pc)
      {
         if (_ChangeMarkers == null)
         {
            _ChangeMarkers = new List<ValueTuple<Point2, int>>();
            Pline pl = pc.EntityPline.Pline;

            var ents = pc.Entity.Dwg.Entities.Where(a => (a is E2Pline ep && ep.Pline.IsLine) || a is E2Point);
            foreach (var ent in ents)
            {
               if (ent is E2Point ep2)
               {
                  if (pl.Contains(ep2.Pt) == 0)
                  {
                     _ChangeMarkers.Add((ep2.Pt, pl.GetClosestSeg(ep2.Pt)));
                  }
               }
               else
               {
                  Pline lpl = (ent as E2Pline).Pline;
                  var list = pl.GetIntersections(lpl.P1, lpl.P2, false);
                  if (list.Any())
                  {
                     _ChangeMarkers.AddRange(list.Select(a => (a.Item1, a.Item2)));
                  }
               }
            }
         }
         return _ChangeMarkers;
      }
      /// <summary>
      /// Finds what a click would do, in priority order: remove an existing change point, add at a
      /// corner-offset point, add at a drawing marker (chamfer mode only), then add at the closest
      /// point on the contour. The first hit within the pick box wins.
      /// </summary>
      ChangePoint GetActionChangePoint()
      {
         PlineCut pc = mCut as PlineCut;
         var tdn = pc.TDNeutral;
         Pline pl = pc.EntityPline.Pline;
         Pline cp = tdn.Profile;
         // CC changes are measured on the neutral trace profile, which has the approach segments
         // first. appcount is their number and is subtracted to give lies measured on the contour
         // itself.
         int appcount = tdn.AppProfile?.Count ?? 0;

         Point2 ptMouse = GLMouse.Pos2D;
         bool isCC = meActionMode == EActionMode.CC;
         if (mTechPcmt != null)
         {
            ptMouse *= mTechPcmt.InvXfm;
         }
         if (isCC)
         {
            if (!pc.CCChanges.IsDefaultOrEmpty)
            {
               foreach (PlineCut.CCChange cc in pc.CCChanges)
               {
                  // For example, with two approach segments, a change at lie 3.5 sits at lie 5.5
                  // on the profile.
                  var lie = cc.Lie + (appcount);
                  Point2 resp = cp.GetPointAt(lie);
                  if (ptMouse.DistTo(resp) < FX.PickBoxF)
                  {
                     return new ChangePoint(EActionPoint.Remove, resp, cc.Lie);
                  }
               }
            }
         }
         else if (pc.BevelChangePoints != null)
         {
            foreach (PlineCut.BevelChangePoint cce in pc.BevelChangePoints)
            {
               Point2 resp = pl.GetPointAt(cce.Lie);
               if (ptMouse.DistTo(resp) < FX.PickBoxF)
               {
                  return new ChangePoint(EActionPoint.Remove, resp, cce.Lie);
               }
            }
         }
         // CC mode works on the profile from after the approach, and skips offset points when the
         // corner offset is essentially zero. Chamfer mode works on the contour from segment 0 and
         // always tests offset points.
         var (toffset, ia, start, opl) = isCC ? (CornerOffset, CornerOffset > 1e-6, appcount, cp) : (ChamferOffsetFromCorner, true, 0, pl);
         if (ia)
         {
            for (int i = start; i < opl.Count; i++)
            {
               Segment seg = opl[i];
               var l = seg.Length;
               if (l > toffset)
               {
                  // Segments no longer than the offset are skipped. For a segment 20 long with
                  // offset 5, r is 0.25, so points at 0.25 and 0.75 along it are tested. At
                  // profile index 4 with start 2, they give lies 2.25 and 2.75.
                  var r = toffset / l;
                  Point2 resp = seg.GetPointAt(r);
                  if (ptMouse.DistTo(resp) < FX.PickBoxF)
                  {
                     return new ChangePoint(EActionPoint.AddOffset, resp, i + r - start);
                  }
                  resp = seg.GetPointAt(1 - r);
                  if (ptMouse.DistTo(resp) < FX.PickBoxF)
                  {
                     return new ChangePoint(EActionPoint.AddOffset, resp, i + 1 - r - start);
                  }
               }
            }
         }
         if (!isCC)
         {
            var markers = GetChamferChangeMarkers(pc);
            foreach ((Point2, int) marker in markers)
            {
               Point2 resp = marker.Item1;
               int si = marker.Item2;
               if (ptMouse.DistTo(resp) < FX.PickBoxF)
               {
                  return new ChangePoint(EActionPoint.Add, resp, si + pl[si].GetLie(resp));
               }
            }
         }

         // segindex is filled by whichever branch runs.
         Point2 plineClosestP = isCC ? cp.GetClosestPoint(ptMouse, out int segindex) : pl.GetClosestPoint(ptMouse, out segindex);
         int resl = isCC ? appcount : 0;
         // In CC mode, a closest point on an approach segment is rejected.
         if (segindex >= resl && ptMouse.DistTo(plineClosestP) < FX.PickBoxF)
         {
            return new ChangePoint(EActionPoint.Add, plineClosestP, isCC ? segindex + cp[segindex].GetLie(plineClosestP) - appcount : segindex + pl[segindex].GetLie(plineClosestP));
         }
         // Returns an empty change point, which has type None.
         return default;
      }

      //Rest
      int PierceType
      {
         // The index into Pierces, matching the order of PierceTypes. The getter returns -1 if the
         // current pierce is not in the list.
         set { mCut.Pierce = Pierces[value]; }
         get { return Pierces.IndexOf(mCut.Pierce); }
      }
      string[] PierceTypes => Pierces.Select(a => a.XL()).ToArray();
      void SelectAllOpenPlineCuts()
      {
         // Only full cuts count as open pline cuts here.
         BHub.Selection = mTech.AllSteps.OfType<TraceCut>().Where(x => x.IsFullCut && x.EntityPline.Pline.IsOpen).Select(x => new CutStepInstance(x, mTech, mTechPcmt));
      }
      void SelectAllInner()
      {
         // Inner means a contour that is both non-outer and closed.
         BHub.Selection = mTech.AllSteps.OfType<TraceCut>().Where(a => !a.EntityPline.Pline.IsOuter && a.EntityPline.Pline.IsClosed).Select(x => new CutStepInstance(x, mTech, mTechPcmt));
      }
      void SelectallTinyPlineCuts()
      {
         BHub.Selection = mTech.AllSteps.OfType<TraceCut>().Where(a => a.IsTinyContour).Select(a => new CutStepInstance(a, mTech, mTechPcmt));
      }
      void SelectAllPlineCuts()
      {
         BHub.Selection = mTech.AllSteps.OfType<TraceCut>().Select(x => new CutStepInstance(x, mTech, mTechPcmt)); ;
      }
      void SelectSimilarPlineCuts()
      {
         // Outside tooling edit mode, every trace cut in this tech that SimilarTo accepts is
         // selected. In tooling edit mode, each placement sharing this drawing is searched once
         // per distinct tech for trace cuts on the same entity with equal start and end lies, and
         // each step is added only once.
         if (mTechPcmt == null || mTechPcmt.Owner.EditToolingMode == null)
         {
            Pline pl = mCut.EntityPline.Pline;
            BHub.Selection = mTech.AllSteps.OfType<TraceCut>().Where(x => mCut.SimilarTo(x, out _)).Select(x => new CutStepInstance(x, mTech, mTechPcmt));
         }
         else
         {
            HashSet<IStepCollection> techs = new HashSet<IStepCollection>();
            List<CutStepInstance> list = new List<CutStepInstance>();
            foreach (FlatArranger.Placement pcmt in mTechPcmt.Owner.EditToolingMode.Pcmts)
            {
               if (pcmt.Tech.Dwg == mTech.Dwg && !techs.Contains(pcmt.Tech))
               {
                  techs.Add(pcmt.Tech);
                  foreach (TraceCut tc in pcmt.Tech.GetAllStepsOf(mCut.Entity).OfType<TraceCut>())
                  {
                     if (mCut.StartLie.EQ(tc.StartLie) &&
                           mCut.EndLie.EQ(tc.EndLie) &&
                           !list.Any(a => a.Step == tc))
                     {
                        list.Add(new CutStepInstance(tc, pcmt.Tech, pcmt));
                     }
                  }
               }
            }
            BHub.Selection = list;
         }
      }
      void ToPointCut()
      {
         // Replaces the trace cut with a point cut on the same entity and configuration. Marking
         // cuts get a carbon pierce.
         var pc = new PointCut(mCut.EntityPline, mCut.Config);
         if (mCut.IsMarking)
         {
            pc.Pierce = EPierce.Carbon;
         }

         // The new step is added before the old one is removed, and the selection change is then
         // posted to run afterwards.
         mTech.Add(pc);
         mTech.Remove(mCut);

         BA.Post(() =>
         {
            // During a gang edit, later globs add to the selection with Shift instead of replacing
            // it.
            if (GangSecond)
            {
               BHub.SetSelection(new CutStepInstance(pc, mTech, mTechPcmt), EModifiers.Shift);
            }
            else
            {
               BHub.Selection = new CutStepInstance(pc, mTech, mTechPcmt);
            }
         });
      }
      TraceCut mCut;
      /// <summary>
      /// The private bevel copy edited by the bevel properties and cloned into the cut after each
      /// change.
      /// </summary>
      BevelData mBD;
      /// <summary>
      /// The marker shape and optional prompt text for picking mode, set on MoveC and drawn by
      /// OnDraw.
      /// </summary>
      EMarker2D mMarker;
      string mPromptText;
      /// <summary>
      /// Kept so the Done elements can refer to the expanders they close.
      /// </summary>
      GExpander mClickCCBtn;
      GExpander mClickChamferBtn;
      /// <summary>
      /// -1 means no alternate chosen yet; see AltCutConditionIndex.
      /// </summary>
      int mAltCC = -1;
      double mCornerOffset = 5;
      /// <summary>
      /// Starts as None. The Click and Done actions switch it, and it decides how mouse events and
      /// drawing behave.
      /// </summary>
      EActionMode meActionMode;
      bool miCanBevel;
      /// <summary>
      /// Nil means no hover marker is drawn. When set, it holds a point already moved by the
      /// placement transform.
      /// </summary>
      Point2 mPtFeedback = Point2.Nil;
      /// <summary>
      /// The contour direction at the pierce point, used to orient the angle-cross marker.
      /// </summary>
      Vector2 mFeedbackAngle = Vector2.XAxis;
   }
}
