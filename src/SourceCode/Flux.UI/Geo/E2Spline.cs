/*
 * Adds a spline-editing panel with a control-point edit checkbox, then offers either a single-line
 * conversion when the control points are collinear or pitch-based discretization into lines or
 * arcs. Checking the box enters edit mode: it replaces the entity's spline with the result of
 * BA.Clone, registers OnMouse, clears the hub's empty-space click handler and redraws. OnDraw then
 * shows the control polygon and a circle for each point. Unchecking or detaching runs RestoreDwg,
 * which unregisters the mouse and puts back the handler saved in OnAttach. Each conversion swaps
 * the spline for a new polyline entity in the drawing.
 */
using System;
using System.Linq;
using System.Windows.Input;

namespace Flux
{
    [Glob(Draw = true)]
    internal class E2SplineGlob : Glob
    {
        #region Construction

        public E2SplineGlob(E2Spline spline) : base(spline)
            => (mEnt, mDwg) = (spline, spline.Dwg);

        #endregion

        #region UI

        public override void GetUI(List<GElement> set)
        {
            //__________Control points editing
            CheckBox(EGTag.SplineControlPts, false, EditSpline);

            //__________Straight line?
            var pts = mEnt.Spline.Ctrl.Select(a => Geo.P3(a.X, a.Y, 0)).ToArray();
            // Control points are flattened to z=0 and tested for collinearity within 0.001; when
            // they are collinear, only the line button is offered and the discretization expander
            // is skipped.
            if (Geo.AreLinear(pts, 0.001))
            {
                Button(EGTag.SplineToLine, SplineToLine);
                return;
            }

            //__________Discretization
            using (new Expander(this, EGTag.SplineToPline, EGTag.Cancel, () => { }))
            {
                // Bound to the Pitch property by name; it accepts 0.1 to 999999 in steps of 1 and
                // starts at 10.
                Number(EGTag.Pitch, nameof(Pitch), minValue: 0.1, maxValue: 999999, increment: 1);
                Button(EGTag.ToLines, SplineToLines);
                Button(EGTag.ToArcs, SplineToArcs);
            }
        }

        #endregion

        #region APIs

        private double Pitch { get; init; } = 10;

        #endregion

        #region Implementation

        /// <summary>
        /// Keeps the hub's empty-space click handler so RestoreDwg can put it back after EditSpline
        /// sets it to null.
        /// </summary>
        protected override void OnAttach() => mHubClickOnEmptySpace = BHub.ClickOnEmptySpace;
        protected override void OnDetach() => RestoreDwg();

        #endregion

        #region Render

        //------------------------------------
        public override void OnDraw()
        {
            if (miEdit)
            {
                var cPts = mEnt.Spline.Ctrl.ToArray();

                var prevLayer = Lux.Layer;
                Lux.Layer = ELayer.Annotations;
                Lux.Draw(EDraw.Polyline, cPts);
                Lux.Layer = prevLayer;

                for (var i = 0; i < cPts.Length; i++)
                {
                    Lux.Mood = EMood.ThinHalo;

                    // A closed spline's first and last control points coincide, so selecting
                    // either one highlights both; with four points, selecting index 0 also
                    // highlights index 3.
                    if (i == mnSelected)
                        Lux.Mood = EMood.Dreamy;
                    else if (mEnt.Spline.IsClosed)
                    {
                        var last = cPts.Length - 1;
                        if (mnSelected == 0 && i == last) Lux.Mood = EMood.Dreamy;
                        if (mnSelected == last && i == 0) Lux.Mood = EMood.Dreamy;
                    }
                    Lux.Color = Color32.Blue;

                    Lux.DrawBillboardCircle(cPts[i], 7);
                }
            }
        }

        #endregion

        #region Implementation

        private void EditSpline(bool open)
        {
            miEdit = open;
            if (miEdit)
            {
                mEnt.Spline = BA.Clone(mEnt.Spline);
                GLMouse.Register(OnMouse, EMouse.Up | EMouse.Move | EMouse.Down);
                BHub.ClickOnEmptySpace = null;
                Redraw();
            }
            else
                RestoreDwg();
        }

        private void RestoreDwg()
        {
            GLMouse.Unregister(OnMouse);
            BHub.ClickOnEmptySpace = mHubClickOnEmptySpace;
            Redraw();
        }

        private void OnMouse(EMouse em)
        {
            var cPts = mEnt.Spline.Ctrl.ToArray();
            switch (em)
            {
                case EMouse.Down when mnSelected == -1:
                    var ptSnap = new DwgSnap(mDwg).Compute(GLMouse.Pos2D);
                    // Takes the first control point whose squared distance to the snapped cursor
                    // is below the squared pick-box size; with no hit, mnSelected stays -1 and
                    // Escape is injected.
                    mnSelected = cPts.IndexOf(e => e.DistToSq(ptSnap) < FX.PickBoxF * FX.PickBoxF);
                    if (mnSelected == -1)
                        KeyNotify.Inject(Key.Escape);
                    else
                        Redraw();
                    GLMouse.Handled = mnSelected != -1;     // a press on a point is the edit's, not the view's pick
                    break;

                case EMouse.Move:
                    if (mnSelected != -1)
                    {
                        // The translation is the cursor minus the point's current position, so the
                        // point lands on the cursor: point (5,5) with cursor (8,6) gives (3,1).
                        // This uses the raw cursor, not the snapped one.
                        var mat = Matrix2.Translation(GLMouse.Pos2D - cPts[mnSelected]);
                        mEnt.XFormCPt(mnSelected, mat);
                        if (mEnt.Spline.IsClosed)
                        {
                            // Moves the coincident end point of a closed spline by the same
                            // translation, so both ends stay together.
                            if (mnSelected == 0) mEnt.XFormCPt(cPts.Length - 1, mat);
                            if (mnSelected == cPts.Length - 1) mEnt.XFormCPt(0, mat);
                        }
                        Redraw();
                    }
                    break;

                // Reached only while a point is selected, because the earlier case takes presses
                // with nothing selected. This press drops the point, clears the selection and
                // marks an undo step.
                case EMouse.Down:
                    if (mnSelected != -1)
                        Redraw();
                    mnSelected = -1;
                    Undo.Mark(MiscExtensions.XL(4897));
                    GLMouse.Handled = true;
                    break;
            }
        }

        //--------------------------------
        private void SplineToLines() => ReplaceWith(mEnt.Spline.DiscretizeToLines(Pitch));
        private void SplineToArcs() => ReplaceWith(mEnt.Spline.DiscretizeToArcs(Pitch));

        private void SplineToLine()
        {
            var sp = mEnt.Spline;
            ReplaceWith(Pline.MakeLine(sp.Start, sp.End));
        }

        /// <summary>
        /// Wraps the polyline in a new entity, replaces the spline with it in the drawing, and sets
        /// the selection later through BA.Post rather than inline.
        /// </summary>
        private void ReplaceWith(Pline pline)
        {
            var e2p = new E2Pline(pline);
            mDwg.Replace(mEnt, e2p);
            BA.Post(() => BHub.Selection = e2p);
        }

        #endregion

        //===========================================
        #region Data

        private readonly Drawing2 mDwg;
        private readonly E2Spline mEnt;
        private bool miEdit;
        private Action<Point2> mHubClickOnEmptySpace;
        private int mnSelected = -1;

        #endregion
    }
}
