
/*
 * Wraps one drawing entity together with its step collection and an optional sheet placement, so
 * the UI can select, clear and list the cutting steps attached to that shape. `Make` returns the
 * pline subclass for polylines, which adds wirejoint and scrap operations. `EntityToolingGlob`
 * builds the generic panel: delete, jump to the first cut, select all, and go up to part tooling.
 * `E2PlineToolingGlob` builds the contour panel for wirejoints, corner offset, scrap and
 * similar-shape selection, and draws hover feedback. Step geometry lives in part coordinates, so
 * mouse points are mapped back through `InvXfm` and feedback points forward through `Xfm` whenever
 * a placement is present.
 */
namespace Flux
{
    /// <summary>
    /// This class manages fabrication tooling assigned to shapes. It is used for UI level access
    /// to Tech tooling assigned to Tech entity of the cut part.
    /// </summary>
    internal class EntityTooling
    {
        /// <summary>
        /// The shape whose tooling is wrapped; every step query on mTech is keyed by this entity.
        /// </summary>
        readonly Entity2 mEntity;
        readonly IStepCollection mTech;
        /// <summary>
        /// May be null, in which case coordinates are used untransformed and the generic glob
        /// offers navigation up to the part tooling.
        /// </summary>
        readonly FlatArranger.Placement mTechPcmt;

        /// <summary>
        /// Protected so that instances come from Make or from the pline subclass.
        /// </summary>
        protected EntityTooling(Entity2 entity, IStepCollection tech, FlatArranger.Placement pcmt)
        {
            mEntity = entity;
            mTech = tech;
            mTechPcmt = pcmt;
        }

        /// <summary>
        /// Polyline entities get E2PlineTooling so that the wirejoint and scrap members are
        /// available; every other entity type gets the base wrapper.
        /// </summary>
        public static EntityTooling Make(Entity2 entity, IStepCollection stepCollection, FlatArranger.Placement pcmt)
            => entity is E2Pline pline ? new E2PlineTooling(pline, stepCollection, pcmt) : new EntityTooling(entity, stepCollection, pcmt);

        public Entity2 Entity => mEntity;

        /// <summary>
        /// Write-only: setting it marks the entity and every step attached to it, so shape and cuts
        /// highlight together.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                mEntity.IsSelected = value;
                foreach (var step in mTech.GetAllStepsOf(mEntity))
                {
                    step.IsSelected = value;
                }
            }
        }

        public IStepCollection Tech => mTech;

        public FlatArranger.Placement TechPcmt => mTechPcmt;

        public void ClearSteps() => mTech.ClearStepsOf(mEntity);

        public IEnumerable<CutStep> EnumerateSteps() => mTech.GetAllStepsOf(mEntity);

        public bool HasSteps() => mTech.HasSteps(mEntity);
    }

    internal class E2PlineTooling : EntityTooling
    {
        #region Default ctor

        public E2PlineTooling(E2Pline ent, IStepCollection tech, FlatArranger.Placement pcmt)
            : base(ent, tech, pcmt)
        { }

        #endregion Default ctor

        /// <summary>
        /// Hides the base property with the typed entity; the constructor only accepts E2Pline, so
        /// the `as` cast succeeds.
        /// </summary>
        public E2Pline Entity => base.Entity as E2Pline;

        public bool HasWirejoints() => Tech.HasWirejoints(Entity);

        /// <summary>
        /// Passing true reduces instead of increasing; the callers in the glob guard the returned
        /// list with `?.`.
        /// </summary>
        public List<PlineCut> IncreaseWirejoints(bool iReduceInstead) => Tech.IncreaseWirejoints(Entity, iReduceInstead);

        public void RemoveWirejoints() => Tech.RemoveWirejoints(Entity);

        /// <summary>
        /// The returned scrap cut may be null; `Scrap` in the glob warns in that case.
        /// </summary>
        public ScrapCut Scrap() => Tech.Scrap(Entity, true);

        public void Unscrap() => Tech.Unscrap(Entity);

        /// <summary>
        /// Returns the width of the wire joints of the first wire-jointed cut of this shape.
        /// </summary>
        public double WirejointWidth => new CutCAMSettings(Tech.GetAllStepsOf(Entity).First(a => a.IsWirejointed)).WirejointWidth;
    }

    /// <summary>
    /// This class displays global properties of all tooling steps assigned to this shape.
    /// </summary>
    internal class EntityToolingGlob : Glob
    {
        /// <summary>
        /// The wrapped tooling whose steps this panel deletes, navigates to or selects.
        /// </summary>
        readonly EntityTooling mET;

        public EntityToolingGlob(EntityTooling et) : base(et) => mET = et;

        public override void GetUI(List<GElement> set)
        {
            // Delete is always listed but disabled while the shape has no steps.
            set.Add(new GButton(EGTag.Delete, DeleteEntityTooling) { Disabled = !mET.HasSteps(), ToolTip = 2641 });

            if (mET.HasSteps())
            {
                set.Add(new GNavigate(GNavigate.EDir.Down, EGTag.CutStep, SelectFirstCut) { ToolTip = 2649 });
            }

            set.Add(new GSelection(EGTag.SelectAll, SelectAll));

            // Going up to part tooling is offered only when there is no sheet placement and a step
            // collection exists.
            if (mET.TechPcmt == null && mET.Tech != null)
            {
                set.Add(new GNavigate(GNavigate.EDir.Up, EGTag.PartTooling, ToPartTooling) { ToolTip = 2643 });
            }
        }

        #region local funcs

        /// <summary>
        /// Delete all tooling assigned to this shape. This includes all cuts and similar operations.
        /// </summary>
        void DeleteEntityTooling()
        {
            // Steps are cleared before the selection is reset, so the rebuilt panels see the
            // now-empty tooling.
            mET.ClearSteps();
            var currentSelection = BHub.Selection; // settings the selection to null removes all shapes -> we preserve it here
            BHub.ClearSelection(); // must be called to have selection refreshed correctly
            BHub.Selection = currentSelection; // restore selection
        }

        void SelectAll()
        {
            // Wraps every toolable entity of the same tech and placement through Make, so
            // polylines in the new selection get pline tooling.
            BHub.Selection = mET.Tech.ToolableEntities.Select(a => EntityTooling.Make(a, mET.Tech, mET.TechPcmt));
        }

        /// <summary>
        /// Select the tooling of the first cut operation this shape has.
        /// </summary>
        void SelectFirstCut()
        {
            // Takes the first step in the order GetAllStepsOf yields; with no steps the selection
            // is left unchanged.
            var cut = mET.EnumerateSteps().FirstOrDefault();
            if (cut != null)
            {
                BHub.Selection = new CutStepInstance(cut, mET.Tech, mET.TechPcmt);
            }
        }

        void ToPartTooling()
        {
            if (mET.Tech != null)
            {
                BHub.Selection = mET.Tech;
            }
        }

        #endregion local funcs
    }

    /// <summary>
    /// This class serves as global glob of a shape's tooling and allows editing of
    /// wire joints and other shape tooling like scrap.
    /// </summary>
    [PStatic]
    [Glob(overrides: EMouse.SingleClicks | EMouse.RightDrag, redrawOnZoom: true, draw: true)]
    internal class E2PlineToolingGlob : Glob
    {
        /// <summary>
        /// Distance from each end node of a segment at which a click can place an offset wirejoint.
        /// Being static, it is shared by every contour panel, and it is edited through the
        /// CornerOffset box (0.1 to 2000).
        /// </summary>
        [Length(99f)]
        public static float WirejointOffsetFromCorner = 6;

        /// <summary>
        /// Result of a hover hit test: the kind of wirejoint position, the point in part
        /// coordinates, and the cut that owns it.
        /// </summary>
        private class WirejointActionPoint
        {
            public WirejointActionTypes Type;
            public Point2 Pt;
            public PlineCut Cut;

            public WirejointActionPoint(WirejointActionTypes type, Point2 ptOn, PlineCut cut)
            {
                Type = type;
                Pt = ptOn;
                Cut = cut;
            }
        }

        /// <summary>
        /// Listed in the priority order that GetWirejointActionPoint tests: escape gap, corner
        /// node, offset point, then anywhere on a segment.
        /// </summary>
        private enum WirejointActionTypes
        {
            EndGap,
            CornerJoint,
            OffsetFromCorner,
            OnSegment,
        }

        readonly E2PlineTooling mPlT;
        readonly E2Pline mEntity;
        /// <summary>
        /// Marker, the prompt texts and mPtFeedback drive OnDraw; while mPtFeedback is Nil nothing
        /// is drawn.
        /// </summary>
        EMarker2D mMarker;
        string mPromptText;
        string mPromptText2;
        /// <summary>
        /// Kept so that hit testing can ask whether click-editing mode is expanded.
        /// </summary>
        GExpander mAddRemoveWirejointsBtn;
        /// <summary>
        /// Cached state so that WirejointCountChanged toggles the Reduce and Remove buttons only
        /// when the state actually flips.
        /// </summary>
        bool mEntityHasWirejoints;
        Point2 mPtFeedback = Point2.Nil;

        public E2PlineToolingGlob(E2PlineTooling plt)
            : base(plt)
        {
            mPlT = plt;
            mEntity = plt.Entity;
        }

        /// <summary>
        /// Rebuilds the contour panel; the wirejoint and scrap groups appear only for closed
        /// contours that already have steps.
        /// </summary>
        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader(EGTag.EditContourTooling));

            // Copying tooling is offered only for inner contours.
            if (!mEntity.Pline.IsOuter)
            {
                set.Add(new GButton(EGTag.CopyTooling, CopyToolingToSimilarContours) { NoGang = true });
            }

            if (mEntity.Pline.IsClosed && mPlT.HasSteps())
            {
                mEntityHasWirejoints = mPlT.HasWirejoints();
                // On a sheared sheet with a single outer contour, that contour gets no
                // increase/reduce/remove group; only click editing remains.
                bool sheetIsShearer = mEntity.Pline.IsOuter && mEntity.Dwg.HasOneOuterPline && mPlT.Tech.Config.Settings.ShearedSheet;

                if (!sheetIsShearer)
                {
                    set.Add(new GExpander(EGTag.WirejointActions, null));
                    set.Add(new GButton(EGTag.IncreaseWirejoints, IncreaseWirejoints) { ToolTip = 2645 });
                    set.Add(new GButton(EGTag.ReduceWirejoints, ReduceWirejoints) { RightHalf = true, ToolTip = 2646 });
                    set.Add(new GButton(EGTag.RemoveWirejoints, RemoveWirejoints) { ToolTip = 2647 });
                }
                // The reference is stored because GetWirejointActionPoint returns null unless this
                // expander is expanded.
                set.Add(mAddRemoveWirejointsBtn = new GExpander(EGTag.ClickWirejoints, null) { ButtonLook = true, NoGang = true, ToolTip = 2648 });
                set.Add(new GTextBox(EGTag.CornerOffset, this, nameof(WirejointOffsetFromCorner), 0.1, 2000, 1) { NoGang = true, ToolTip = 2655 });
                set.Add(new GEndExpander(EGTag.Done, null, mAddRemoveWirejointsBtn) { NoGang = true });
                // The closing expander is added only when the matching opener was, keeping the
                // expander pairs balanced.
                if (!sheetIsShearer)
                {
                    set.Add(new GEndExpander(EGTag.WirejointActions));
                }

                if (!mEntity.Pline.IsOuter)
                {
                    set.Add(new GExpander(EGTag.ScrapActions, null));
                    set.Add(new GButton(EGTag.Scrap, Scrap));
                    // Unscrap is enabled only while the contour is scrapped.
                    set.Add(new GButton(EGTag.Unscrap, Unscrap) { Disabled = !mPlT.Tech.IsScrapped(mEntity) });
                    set.Add(new GEndExpander(EGTag.ScrapActions));
                }
            }

            if (!mEntity.Pline.IsOuter)
            {
                set.Add(new GSelection(EGTag.SelectAllInner, SelectAllInner) { ToolTip = 9036 });
            }

            set.Add(new GSelection(EGTag.SelectSimilarPlines, SelectSimilar) { ToolTip = 2644 });

            // Were not able to add a wirejoint if there was a chamfer on a neighbouring segment. This is caused in LaserWirejoint when
            // we create a LaserArc instead of a Line.
            bool hasBevel = mPlT.EnumerateSteps().OfType<PlineCut>().Any(a => a.HasBevel);
            // Runs after the panel is built. mEntityHasWirejoints keeps its default false outside
            // the closed-with-steps branch, so open or stepless contours also get Reduce and
            // Remove disabled; a bevel disables Increase as well.
            if (!mEntityHasWirejoints || hasBevel)
            {
                BA.UIPostOnce(() =>
                {
                    GlobHost.Enable(EGTag.IncreaseWirejoints, hasBevel == false);
                    GlobHost.Enable(EGTag.ReduceWirejoints, false);
                    GlobHost.Enable(EGTag.RemoveWirejoints, false);
                });
            }
        }

        public override void GetTips(List<GElement> set)
        {
            set.Add(new GHeader(EGTag.EditContourTooling));
            if (mPlT.HasWirejoints())
            {
                // Shown only when the contour has wirejoints.
                set.Add(new GInfo(EGTag.WirejointWidth, mPlT.WirejointWidth.WithUnit(nDecimals: 2)));
            }
        }

        public override void OnDraw()
        {
            // mPtFeedback is in part coordinates and is moved onto the sheet through the placement
            // transform.
            if (!mPtFeedback.IsNil)
            {
                Point2 pt = mPtFeedback;
                if (mPlT.TechPcmt != null)
                {
                    pt *= mPlT.TechPcmt.Xfm;
                }

                Lux.Layer = ELayer.FeedbackOnTop;
                // Axes are unit vectors along X and Y at pt; the size 2 / PixelsPerMM is two
                // pixels expressed in mm, so the marker keeps its screen size when zooming.
                Lux.DrawMarker(mMarker, new CoordSystem(pt.ToPoint3(), pt.RadialMove(1, 0).ToPoint3(), pt.RadialMove(1, MathG.HalfPI).ToPoint3()), 2 / Lux.UIScene.PixelsPerMM);
                if (!string.IsNullOrWhiteSpace(mPromptText))
                {
                    double textSize = 15;
                    double mmPerPixRcp = Lux.UIScene.PixelsPerMM;
                    // Estimated text extent in pixels, converted to mm. Example: 20 characters at
                    // size 15 give 20*15*0.25+3 = 78 pixels, which is 19.5 mm at 4 px/mm. The
                    // first text is shifted down-left by (w,h); the second text is shifted
                    // up-right by its own width.
                    double w = (((mPromptText.Length * textSize) * 0.25) + (3)) / mmPerPixRcp;
                    double h = ((textSize * 0.4) + (3)) / mmPerPixRcp;
                    Lux.DrawBillboardText(mPromptText, pt.Move(-w, -h), (float)textSize);
                    if (!string.IsNullOrWhiteSpace(mPromptText2))
                    {
                        w = (((mPromptText2.Length * textSize) * 0.25) + (3)) / mmPerPixRcp;
                        Lux.Layer = ELayer.FeedbackText;
                        Lux.DrawBillboardText(mPromptText2, pt.Move(w, h), (float)textSize);
                    }
                }
            }
        }

        #region local funcs

        void CopyToolingToSimilarContours()
        {
            // Targets are the similar contours, minus this one and minus any marked as covered.
            var similarContours = GetSimilarPlines().Except(mEntity).Where(a => mPlT.Tech.IsMarkedAsCovered(a) == false).ToArray();
            foreach (var contour in similarContours)
            {
                mPlT.Tech.ClearStepsOf(contour); // clear is important, since we copy
                // ToArray snapshots the source steps before Add writes into the same collection.
                foreach (var step in mPlT.EnumerateSteps().ToArray())
                {
                    mPlT.Tech.Add(step.Clone(contour));
                }
            }
        }

        /// <summary>
        /// Hit test for click-editing wirejoints; returns null while dragging, when click mode is
        /// not expanded, when the contour is open, or when nothing lies within the pick box.
        /// </summary>
        WirejointActionPoint GetWirejointActionPoint()
        {
            if (GLMouse.IsDragging || mAddRemoveWirejointsBtn == null || !mAddRemoveWirejointsBtn.IsExpanded) { return null; }

            Pline pline = mEntity.Pline;
            // The mouse position is converted to part coordinates so it can be compared with step
            // geometry.
            Point2 ptMouseInLayout = GLMouse.Pos2D;
            if (mPlT.TechPcmt != null)
            {
                ptMouseInLayout *= mPlT.TechPcmt.InvXfm;
            }

            if (mEntity.Pline.IsClosed)
            {
                var cuts = mPlT.EnumerateSteps().OfType<PlineCut>().ToArray();
                PlineCut bestCut;

                // The escape points of the cuts take priority over every other hit.
                foreach (var cut in cuts)
                {
                    if (cut.EscapeBase.DistTo(ptMouseInLayout) < FX.PickBoxF)
                    {
                        return new WirejointActionPoint(WirejointActionTypes.EndGap, cut.EscapeBase, cut);
                    }
                }

                bestCut = null;
                // A corner node within the pick box yields a corner joint, except at the cut's
                // approach base, which returns no action.
                var node = pline.GetClosestNode(ptMouseInLayout, out double dist);
                if (dist < FX.PickBoxF)
                {
                    if ((bestCut = cuts.FirstOrDefault(a => a.ContainsNode(node))) != null)
                    {
                        var p = pline.GetNode(node);
                        if (bestCut.ApproachBase.DistTo(p) < FX.PickBoxF)
                        {
                            return null;
                        }

                        return new WirejointActionPoint(WirejointActionTypes.CornerJoint, p, bestCut);
                    }
                }

                // A near-zero offset skips the offset-point test entirely.
                if (WirejointOffsetFromCorner > 1e-6)
                {
                    for (int iSeg = 0; iSeg < pline.Count; ++iSeg)
                    {
                        var s = pline[iSeg];
                        var length = s.Length;

                        // Lies are the segment index plus a fraction. Example: length 50 and
                        // offset 6 give parameters 0.12 and 0.88, tested as lies iSeg+0.12 and
                        // iSeg+0.88. Shorter segments are skipped.
                        if (length > WirejointOffsetFromCorner)
                        {
                            if ((bestCut = cuts.FirstOrDefault(a => a.ContainsLie(iSeg + (WirejointOffsetFromCorner / length), false))) != null)
                            {
                                var p = s.GetPointAt(WirejointOffsetFromCorner / length);
                                // The point must be near the mouse and lie on the contour within
                                // 1e-6.
                                if (p.DistTo(ptMouseInLayout) < FX.PickBoxF && pline.DistTo(p) < 1e-6)
                                {
                                    return new WirejointActionPoint(WirejointActionTypes.OffsetFromCorner, p, bestCut);
                                }
                            }
                            if ((bestCut = cuts.FirstOrDefault(a => a.ContainsLie(iSeg + 1 - (WirejointOffsetFromCorner / length), false))) != null)
                            {
                                var p = s.GetPointAt(1 - (WirejointOffsetFromCorner / length));
                                if (p.DistTo(ptMouseInLayout) < FX.PickBoxF && pline.DistTo(p) < 1e-6)
                                {
                                    return new WirejointActionPoint(WirejointActionTypes.OffsetFromCorner, p, bestCut);
                                }
                            }
                        }
                    }
                }

                // Fallback: the nearest point on the contour, with its lie built as segment index
                // plus the position within that segment.
                if (pline.DistTo(ptMouseInLayout) < FX.PickBoxF)
                {
                    var p = pline.GetClosestPoint(ptMouseInLayout, out int iSeg);
                    var lie = iSeg + pline[iSeg].GetLie(p);

                    if ((bestCut = cuts.FirstOrDefault(a => a.ContainsLie(lie, false))) != null)
                    {
                        return new WirejointActionPoint(WirejointActionTypes.OnSegment, p, bestCut);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by shape descriptor when it is defined, otherwise by geometric SimilarTo within
        /// 1e-3; the contour itself is included, so callers exclude it where needed.
        /// </summary>
        IEnumerable<E2Pline> GetSimilarPlines()
        {
            var sid = mEntity.Pline.ShapeDesc;
            foreach (var other in mEntity.Dwg.Entities.OfType<E2Pline>())
            {
                if ((sid.Id != EShape.Undef && sid.IsSimilar(other.Pline.ShapeDesc, 0.0)) || mEntity.Pline.SimilarTo(other.Pline, false, 1e-3) != null)
                {
                    yield return other;
                }
            }
        }

        /// <summary>
        /// The cuts that changed are selected, then the button state and the analytics are updated.
        /// </summary>
        void IncreaseWirejoints()
        {
            mPlT.IncreaseWirejoints(false)?.ForEach(x => x.IsSelected = true);
            WirejointCountChanged(true);
        }

        void ReduceWirejoints()
        {
            mPlT.IncreaseWirejoints(true)?.ForEach(x => x.IsSelected = true);
            WirejointCountChanged(false);
        }

        void RemoveWirejoints()
        {
            mPlT.RemoveWirejoints();
            WirejointCountChanged(false);
        }

        /// <summary>
        /// Every closed inner contour in E2PlinesStd, wrapped with the same tech and placement.
        /// </summary>
        void SelectAllInner()
        {
            var list = new List<object>();
            foreach (var a in mEntity.Dwg.E2PlinesStd.Where(a => !a.Pline.IsOuter && a.Pline.IsClosed))
            {
                list.Add(new E2PlineTooling(a, mPlT.Tech, mPlT.TechPcmt));
            }
            BHub.Selection = list;
        }

        void SelectSimilar()
        {
            var list = new List<object>();
            foreach (var a in GetSimilarPlines())
            {
                list.Add(new E2PlineTooling(a, mPlT.Tech, mPlT.TechPcmt));
            }
            BHub.Selection = list;
        }

        void Scrap()
        {
            bool scrapped = mPlT.Tech.IsScrapped(mEntity);
            // On success, the selection switches to the new scrap cut through a posted action;
            // otherwise warning 6071 is shown.
            var scrapTooling = mPlT.Scrap();
            if (scrapTooling != null)
            {
                BA.Post(() => BHub.Selection = new CutStepInstance(scrapTooling, mPlT.Tech, mPlT.TechPcmt));
            }
            else FX.Out(EOut.Warning, 6071);
        }

        void Unscrap()
        {
            mPlT.Unscrap();
            // The refresh rebuilds the panel so the Unscrap button's disabled state is updated.
            Glob.Refresh();
        }

        /// <summary>
        /// Adding wirejoints to a contour that has them also unscraps it. The Reduce and Remove
        /// buttons are toggled only when the has-wirejoints state changes, and each call records an
        /// analytics action.
        /// </summary>
        void WirejointCountChanged(bool added)
        {
            bool hasWirejoints = mPlT.HasWirejoints();
            if (hasWirejoints && added)
            {
                mPlT.Tech.Unscrap(mEntity);
            }

            if (mEntityHasWirejoints != hasWirejoints)
            {
                GlobHost.Enable(EGTag.ReduceWirejoints, hasWirejoints);
                GlobHost.Enable(EGTag.RemoveWirejoints, hasWirejoints);
                mEntityHasWirejoints = hasWirejoints;
            }

            ValdanoAnalytics.UserAction(added ? ValdanoAnalytics.EUserAction.WirejointAdded : ValdanoAnalytics.EUserAction.WirejointRemoved, Layout.Current, 0);
        }

        #endregion local funcs
    }
}
