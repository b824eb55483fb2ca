/*
 * Makes a contour-entry presenter draggable in the viewport. Hovering over the presenter's own
 * geometry shows a circle hint marker, and pressing the left button hands off to a
 * ContourEntryDragger, starting from the picked world point. The panel and the tooltip show only a
 * header.
 */
using System.Collections.Generic;

namespace Flux
{
    [Glob(Draw = true, Mouse = EMouse.OverGeo | EMouse.LeftButton, RedrawOnZoom = true)]
    class ContourEntryGlob : Glob
    {
        public ContourEntryGlob(ContourEntryPresenter contourEntry) : base(contourEntry)
        {
        }

        ContourEntryPresenter ContourEntry => (ContourEntryPresenter)Obj;

        public override void GetUI(List<GElement> set)
        {
            Header("Contour entry");
        }

        public override void GetTips(List<GElement> set)
        {
            Header("Contour entry");
        }

        public override void OnDraw()
        {
            if (ShowDragHint)
            {
                Lux.Layer = ELayer.Overlay;
                // The marker is lifted 3 units along Z and drawn on the overlay layer. Its size, 8
                // / PixelsPerMM, keeps it about 8 pixels wide at any zoom, which is why the glob
                // redraws on zoom.
                var ptMarker = ContourEntry.MarkerPosition + Vector3.ZAxis * 3;
                var cs       = new CoordSystem(ptMarker, Vector3.XAxis, Vector3.YAxis);
                Lux.DrawMarker(EMarker2D.Circle, cs, 8 / Lux.UIScene.PixelsPerMM);
            }
        }

        public override void OnMouseOverVM(EMouse em)
        {
            // No picking is done during a drag, so the null result hides the hint for the whole
            // drag.
            PickData rv = GLMouse.IsDragging ? null : Lux.Pick();
            //pick mouse drag for user-editable mark
            if (rv is null || !ReferenceEquals(rv.VModel.Obj, ContourEntry))
            {
                ShowDragHint = false;
                return;
            }

            if (em == EMouse.LeftButton)
            {
                // The dragger is created only for its side effects. Glob.Refresh is its callback,
                // and the hint is hidden because the drag takes over.
                new ContourEntryDragger(ContourEntry, rv.PtWorld, Glob.Refresh);
                ShowDragHint = false;
            }
            else
                ShowDragHint = true;
        }

        bool ShowDragHint
        {
            get => _showDragHint;
            set
            {
                // Redraws only on an actual change, so repeated hover events with the same state
                // cost nothing.
                if (_showDragHint == value) return;
                _showDragHint = value;
                Redraw();
            }
        }

        bool _showDragHint = false;
    }
}
