/*
 * Lets the user place the NC origin either by typing X, Y and Z or by dragging it in the viewport.
 * Each text box is limited to the presenter's axis minimum and maximum. Hover and drag follow the
 * same pattern as the contour entry: picking this presenter's own geometry shows a circle hint,
 * and the left button starts an NcOriginDragger from the picked point.
 */
using System.Collections.Generic;

namespace Flux
{
    [Glob(Draw = true, Mouse = EMouse.OverGeo | EMouse.LeftButton, RedrawOnZoom = true)]
    class NcOriginGlob : Glob
    {
        public NcOriginGlob(NcOriginPresenter ncOrg) : base(ncOrg)
        {
        }

        NcOriginPresenter NcOrg => (NcOriginPresenter)Obj;

        TrimTech Tech => NcOrg.Tech;

        public override void GetUI(List<GElement> set)
        {
            Header("NC origin");
            set.Add(new GTextBox("X", EGTag.Length, this, nameof(NcOrgX), NcOrg.XAxisMin, NcOrg.XAxisMax, 1));
            set.Add(new GTextBox("Y", EGTag.Length, this, nameof(NcOrgY), NcOrg.YAxisMin, NcOrg.YAxisMax, 1));
            set.Add(new GTextBox("Z", EGTag.Length, this, nameof(NcOrgZ), NcOrg.ZAxisMin, NcOrg.ZAxisMax, 1));
        }

        public override void GetTips(List<GElement> set)
        {
            Header("NC origin");
            Info("Position", NcOrg.NcOriginPt);
        }

        public override void OnDraw()
        {
            if (ShowDragHint)
            {
                Lux.Layer = ELayer.Overlay;
                // The hint is raised 12 units along Z and drawn on the overlay layer. Its size, 8
                // / PixelsPerMM, keeps it about 8 pixels wide at any zoom.
                var ptMarker = NcOrg.NcOriginPt + Vector3.ZAxis * 12;
                var cs = new CoordSystem(ptMarker, Vector3.XAxis, Vector3.YAxis);
                Lux.DrawMarker(EMarker2D.Circle, cs, 8 / Lux.UIScene.PixelsPerMM);
            }
        }

        public override void OnMouseOverVM(EMouse em)
        {
            // No picking is done during a drag, so the hint stays hidden until the drag ends.
            PickData rv = GLMouse.IsDragging ? null : Lux.Pick();
            //pick mouse drag for user-editable mark
            if (rv is null || !ReferenceEquals(rv.VModel.Obj, NcOrg))
            {
                ShowDragHint = false;
                return;
            }

            if (em == EMouse.LeftButton)
            {
                // The dragger starts from the picked world point and calls Glob.Refresh as its
                // callback.
                new NcOriginDragger(NcOrg, rv.PtWorld, Glob.Refresh);
                ShowDragHint = false;
            }
            else
                ShowDragHint = true;
        }

        double NcOrgX
        {
            get => NcOrg.NcOriginPt.X;
            set
            {
                // The coordinate setters read the current point, replace one coordinate and assign
                // the whole point back. For example, origin (10, 20, 30) with Y set to 5 becomes
                // (10, 5, 30).
                var pt = NcOrg.NcOriginPt;
                NcOrg.NcOriginPt = Geo.P3(value, pt.Y, pt.Z);
            }
        }

        double NcOrgY
        {
            get => NcOrg.NcOriginPt.Y;
            set
            {
                var pt = NcOrg.NcOriginPt;
                NcOrg.NcOriginPt = Geo.P3(pt.X, value, pt.Z);
            }
        }

        double NcOrgZ
        {
            get => NcOrg.NcOriginPt.Z;
            set
            {
                var pt = NcOrg.NcOriginPt;
                NcOrg.NcOriginPt = Geo.P3(pt.X, pt.Y, value);
            }
        }


        bool ShowDragHint
        {
            get => _showDragHint;
            set
            {
                // Redraws only when the hint actually toggles.
                if (_showDragHint == value) return;
                _showDragHint = value;
                Redraw();
            }
        }

        bool _showDragHint = false;
    }
}
