/*
 * Builds the property panel, hover tips and overlay for a 2D polyline entity, and carries out its
 * edit actions: changing a circle's radius, selecting similar or open polylines, and converting to
 * a bend line or a profile. GetUI must run before the ToBendLine and ToE2Profile callbacks,
 * because it stores the segment nearest the mouse in mSeg and the candidate profile in mProfile,
 * which those callbacks then use. Both conversions replace the entity in the drawing and post the
 * selection update to run later.
 */
using System.Collections;
using System.Linq;

namespace Flux
{
    [Glob(Draw = true)]
    internal class E2PlineGlob : Glob
    {
        //----------------------------------------------------
        #region Construction / Invalidation / Destruction

        public static E2PlineGlob Make(E2Pline pline)
        {
            // Without 2D edit permission no glob is made, so callers must accept a null result.
            if (!Permit.Edit2D)
                return null;

            return new E2PlineGlob(pline);
        }

        private E2PlineGlob(E2Pline pline) : base(pline)
            => (mEP, mDwg) = (pline, pline.Dwg);

        #endregion

        #region UI / Tips

        public override void GetUI(List<GElement> set)
        {
            var pl = mEP.Pline;
            var sd = pl.ShapeDesc;

            //__________Shape
            if (sd.Id != 0)
                Header((sd.Id).XL());

            //__________OpenLine
            if (pl.IsOpen && pl.Count == 1)
                Header(pl[0].IsCurved ? EGTag.CurvedLine : EGTag.StraightLine);

            // Stored for ToBendLine, which converts this segment index when the button is pressed.
            mSeg = pl.GetClosestSeg(GLMouse.Pos2D);
            if (pl.Count == 1 && !pl[mSeg].IsCurved)
                Button(EGTag.ToBendLine, ToBendLine);

            //__________Parameters
            if (sd.Id != 0)
            {
                // The radius field binds to the CircleRadius property by name, with range 0.001 to
                // 9999 in steps of 0.1.
                if (sd.Id == ShapeId.Circle)
                    Number(EGTag.Radius, nameof(CircleRadius), 0.001, 9999, 0.1);

                Selection(EGTag.SelectSimilarPlines, SelectSimilarPlines);
            }
            else if (pl.IsOpen)
                Selection(EGTag.SelectOpen, SelectOpenPlines);

            //__________Convert to Profile
            if (BHub.Selection is not IList)
            {
                var plNoCl = pl.Clone().Cleanup();
                // A clockwise outline is reversed so the profile is always built from a
                // counter-clockwise one.
                if (plNoCl.Winding == EWinding.CW)
                    plNoCl.Reverse();

                // Cached for ToE2Profile, and the button is offered only when a profile could be
                // built.
                mProfile = plNoCl.ToProfile();
                if (mProfile != null)
                    Button(EGTag.ToProfile, ToE2Profile);
            }
        }

        public override void GetTips(List<GElement> set)
        {
            var pl = mEP.Pline;
            var pt = GLMouse.Pos2D;
            var nSeg = pl.GetClosestSeg(pt);
            var seg = pl[nSeg];

            // The circle check comes first, so a circle is never labelled as a closed line.
            Header(pl.IsCircle ? EGTag.Circle : pl.IsOpen ? EGTag.OpenLine : EGTag.ClosedLine);

            set.Add(new GInfos(EGTag.Layer, mEP.Layer.Name, EGTag.Perimeter, pl.Perimeter));

            if (pl.IsCircle)
                set.Add(new GInfos(EGTag.Center, seg.Center, EGTag.Radius, seg.Radius));
            else
                Info(EGTag.SegCount, pl.Count);
            if (pl.IsClosed)
                Info(EGTag.Area, pl.Area);

            //__________Segment Info
            if (!pl.IsCircle)
            {
                Separator(seg.IsCurved ? EGTag.CurvedSegment : EGTag.StraightSegment);
                set.Add(new GInfos(EGTag.From, seg.A, EGTag.To, seg.B, EGTag.Length, seg.Length));

                // Slope is shown only for oblique straight segments; for example, A(0,0) to B(5,0)
                // shares Y and shows no slope.
                if (seg.IsCurved)
                    Info(EGTag.Radius, seg.Radius);
                else if (!seg.A.X.EQ(seg.B.X) && !seg.A.Y.EQ(seg.B.Y))
                    Info(EGTag.Slope, seg.GetSlopeAt());

                //__________Specials
                if (mEP.HighQualitySegments?.Contains(nSeg) == true)
                    Info(EGTag.SegAttributes, MiscExtensions.XL(6349));
            }

            //__________Element Debug Info
            Info("Layer-use", mEP.Layer.Use);
            Info("UID", mEP.UID);
        }

        #endregion

        //===========================================
        #region APIs

        private double CircleRadius
        {
            // A circle is read through its first segment, and setting a value rebuilds the whole
            // Pline as a new circle around the same center.
            get => mEP.Pline[0].Radius;
            set => mEP.Pline = Pline.MakeCircle(mEP.Pline[0].Center, value);
        }

        /// <summary>
        /// Scans every polyline in the drawing, this one included, and selects those whose shape
        /// description IsSimilar to this one's.
        /// </summary>
        private void SelectSimilarPlines()
        {
            var sel = new List<E2Pline>();

            var stdShapeDesc = mEP.Pline.ShapeDesc;
            foreach (var ep in mDwg.Entities.OfType<E2Pline>())
            {
                var tmpShapeDesc = ep.Pline.ShapeDesc;
                if (stdShapeDesc.IsSimilar(tmpShapeDesc))
                    sel.Add(ep);
            }

            BHub.Selection = sel;
        }

        private void SelectOpenPlines() => BHub.Selection = mDwg.Entities.OfType<E2Pline>().Where(a => a.Pline.IsOpen).ToList();

        /// <summary>
        /// The selection change is posted so it runs after the replacement; if a profile is already
        /// selected, SetSelection is used instead of replacing the selection.
        /// </summary>
        private void ToE2Profile()
        {
            var eProf = new E2Profile(mProfile);
            mDwg.Replace(mEP, eProf);
            BA.Post(() =>
            {
                if (BA.SelectionContains(typeof(E2Profile)))
                    BHub.SetSelection(eProf); // Refresh
                else
                    BHub.Selection = eProf;
            });
        }

        private void ToBendLine()
        {
            var bend = mDwg.ToBendLine(mEP, mSeg);
            BA.Post(() =>
            {
                if (BA.SelectionContains(typeof(E2Bendline)))
                    BHub.SetSelection(bend); // Refresh
                else
                    BHub.Selection = bend;
            });
        }

        #endregion

        #region Draw
        //------------------------------------
        public override void OnDraw()
        {
            var pl = mEP.Pline;

            // Only open polylines get this extra edge between P1 and P2.
            if (pl.IsOpen)
                Lux.Draw(EDraw.Edges, new[] { pl.P1, pl.P2 });
        }

        #endregion

        #region Data

        private readonly E2Pline mEP;
        private readonly Drawing2 mDwg;
        /// <summary>
        /// Set in GetUI and read by ToE2Profile.
        /// </summary>
        private Profile mProfile;
        /// <summary>
        /// Segment index set in GetUI and read by ToBendLine.
        /// </summary>
        private int mSeg;

        #endregion
    }

}
