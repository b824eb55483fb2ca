/*
 * Runs an interactive drag that moves a trace cut's approach (pierce) point along its polyline.
 * While the mouse moves, the position is snapped to the drawing and mapped back into the cut's own
 * coordinates. It is then turned into a fractional node position by GetLie and applied at once
 * through the step collection. On finish, the same position is copied to similar cuts in the
 * current selection, an undo point is marked and the drag time is reported. On cancel, the earlier
 * approach state is restored.
 */
using System.Collections;
using System.Diagnostics;

namespace Flux;


[DragOp(Draw = true)]
class PiercePointDragger : DragOperation2D
{
      #region  Construction
      public PiercePointDragger(TraceCut cut, IStepCollection tech, FlatArranger.Placement techPcmt)
      {
         mCut    = cut;
         mTech   = tech;
         mTechPcmt = techPcmt;
         mSnapComputer = techPcmt == null? new DwgSnap(cut.EntityPline.Dwg)
                                          : new DwgSnap(cut.EntityPline.Dwg, techPcmt.Xfm);
         mOriginalAppLie = cut.StartLie;
         if (cut is PlineCut plcut)
         {
            mAppLieWasFixed = plcut.IsAppLieFixed;
         }
         mSW = new Stopwatch();
      }
      #endregion

      #region  Overrides
      public override void OnDraw()
      {}

      protected override void Action(EAct act)
      {
         if (act == EAct.Start)
         {
            mSW.Start();
            return;
         }
         else if (act == EAct.Move)
         {
            // The snap works in the placed drawing's coordinates, so the inverse placement
            // transform brings the point back into the space where the cut's polyline is defined.
            mPtSnap = mSnapComputer.Compute(GLMouse.Pos2D);
            if (mTechPcmt != null)
               mPtSnap *= mTechPcmt.InvXfm;

            // The approach is moved live on every mouse move, without the entity check that Finish
            // applies.
            mTech.MoveApproach(mCut, GetLie());
            Redraw();
         }
         else if (act == EAct.Finish)
         {
            // Copying to similar cuts happens only when the final snap landed on this cut's own
            // entity.
            if (mSnapComputer.Entity == mCut.Entity)
            {
               double          lie        = GetLie();
               Pline           pl         = mCut.EntityPline.Pline;

               // ToList reads the whole selection before any MoveApproach call changes a cut.
               foreach ((TraceCut similarCut, Matrix2 pcmt) in GetSimilarCutsFromSelection().ToList())
               {
                  double cutlie = lie;
                  // A transformed copy may start at a different node, so its lie is shifted by the
                  // node nearest to where this cut's first point lands. Example: lie 2.5, nearest
                  // node 3, Count 4 gives (2.5+3)%4 = 1.5.
                  if (!pcmt.IsIdentity)
                  {
                     cutlie = (lie + similarCut.EntityPline.Pline.GetClosestNode(pl.P1*pcmt)) % pl.Count;
                  }
                  mTech.MoveApproach(similarCut, cutlie);
               }
            }

            Undo.Mark(6469.XL());

            mSW.Stop();
            ValdanoAnalytics.UserAction(ValdanoAnalytics.EUserAction.MovePiercePoint, Layout.Current, mSW.Elapsed.TotalSeconds);
         }
         else if (act == EAct.Cancel)
         {
            // An approach that was not fixed before the drag has its fix cleared with NaN.
            // Otherwise the original lie is put back.
            if (!mAppLieWasFixed && mCut is PlineCut cancelCut)
            {
               cancelCut.FixedApproachLie = float.NaN;
            }
            else
            {
               mTech.MoveApproach(mCut, mOriginalAppLie);
            }
         }
      }

      #endregion

      #region  Cuts when selected cut is PlineCut

      /// <summary>
      /// Each selected object may be a TraceCut, a TraceCutVM or a CutStepInstance. Only those
      /// SimilarTo this cut are yielded, together with their transform. A selection that is not
      /// enumerable yields only this cut with identity.
      /// </summary>
      private IEnumerable<(TraceCut, Matrix2)> GetSimilarCutsFromSelection()
      {
         if (BHub.Selection is IEnumerable selection)
         {
            foreach (object obj in selection)
            {
               TraceCut cut = obj as TraceCut;
               if (cut == null && obj is TraceCutVM tvm)
                  cut = tvm.Cut;
               if (cut == null && obj is CutStepInstance csi)
                  cut = csi.Step as TraceCut;

               if (cut != null && mCut.SimilarTo(cut, out var pcmt))
               {
                  yield return (cut, pcmt);
               }
            }
         }
         else
         {
            yield return (mCut, Matrix2.Identity);
         }
      }
      #endregion

      /// <summary>
      ///   Compute LieApp
      /// </summary>
      private double GetLie()
      {
         // The closest point on the polyline gives segment index i and a lie from 0 to 1 along
         // that segment.
         Pline pl    = mCut.EntityPline.Pline;
         var   ptNode   = pl.GetClosestPoint(mPtSnap, out int i);
         float angle = ((LaserStep)mCut).Settings.NoCornerProcAngle.D2R();

         double             lie      = pl[i].GetLie(ptNode);
         double             seglen   = pl[i].Length;
         // When no corner rounding is found, twice the maximum rounding radius is used instead.
         double             radius1  = CornerData.GetCornerRounding(pl, i, ((LaserStep)mCut).Settings.CornerRoundingRadius, ((LaserStep)mCut).Settings.CornerRoundingTolerance, angle)?.Radius ?? ((LaserStep)mCut).Settings.CornerRoundingRadius.Max * 2f;
         double             rseg1    = radius1 + 0.1;
         double             radius2  = CornerData.GetCornerRounding(pl, (i + 1) % pl.Count, ((LaserStep)mCut).Settings.CornerRoundingRadius, ((LaserStep)mCut).Settings.CornerRoundingTolerance, angle)?.Radius ?? ((LaserStep)mCut).Settings.CornerRoundingRadius.Max * 2f;
         double             rseg2    = radius2 + 0.1;
         double             angle1   = pl.GetTurnAngle(i) / 2;
         double             angle2   = pl.GetTurnAngle((i + 1) % pl.Count) / 2;
         // The end tolerance is the larger of 0.01 mm expressed as a fraction of the segment and
         // the corner clearance. Example: segment 10, radius 1 (rseg 1.1), turn 90° gives
         // half-angle 45°, tan(45°)=1, tolerance 1.1/10 = 0.11. So a lie within 0.11 of an end
         // snaps to that end.
         double             edgedist = 0.01/seglen;

         if (lie.IsZero(Math.Max(edgedist, Math.Abs(rseg1/(Math.Tan(MathExtensions.HALF_π - angle1)*seglen)))))
            lie = 0;
         else if (lie.EQ(1, Math.Max(edgedist, Math.Abs(rseg2/(Math.Tan(MathExtensions.HALF_π - angle2)*seglen)))))
            lie = 1;

         // The result is node index plus fraction. On a closed polyline, a value equal to Count is
         // the start again, so it wraps to 0.
         float  frac = i + (float)lie;
         if (pl.IsClosed && frac.EQ(pl.Count))
            frac = 0;

         return frac;
      }
      #region  Data
      private readonly TraceCut                   mCut;
      private readonly IStepCollection            mTech;
      private readonly FlatArranger.Placement     mTechPcmt;
      private readonly DwgSnap                    mSnapComputer;
      private readonly Stopwatch                  mSW;
      /// <summary>
      /// mPtSnap is the last snapped mouse point in the cut's own coordinates and is set on each
      /// Move.
      /// </summary>
      private          Point2                     mPtSnap;
      /// <summary>
      /// mOriginalAppLie and mAppLieWasFixed hold the state before the drag and are used only on
      /// Cancel.
      /// </summary>
      private readonly float                      mOriginalAppLie;
      private readonly bool                       mAppLieWasFixed;
      #endregion
}
