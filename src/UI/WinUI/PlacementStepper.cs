/*
 * Lets the user fill a region with copies of the selected placements by moving the mouse away from
 * them. The constructor snapshots the selected placements and derives step sizes from the no-fit
 * polygon of their combined outline, then hooks mouse, keyboard and the actor list. Mouse moves
 * redraw a preview grid. A left release, or a wheel event in drag mode, adds the copies to the
 * FlatArranger and detaches. Escape detaches without adding anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Flux
{
   internal class PlacementStepper : VModel
   {
      public Action OnDetach;
      FlatArranger.Placement[] mPcmts;
      bool mDrag;
      bool mCommonline;
      FlatArranger mFa;
      NestOutline mSelectionOutline;
      double mXStep0;
      double mXStep1;
      double mYStep0;
      double mYStep1;

      public PlacementStepper(FlatArranger fa, bool drag, bool commonline) : base(null)
      {
         mFa = fa;
         mDrag = drag;
         mPcmts = fa.Children.Where(a => a.IsSelected).ToArray();
         mCommonline = commonline;
         // InIt must run before Attach, since Draw and the mouse handler read mSelectionOutline
         // and the step values it sets.
         InIt();
         Attach();
      }

      public bool IsAttached{ get; private set; }
      public FlatArranger.Placement[] Pcmts => mPcmts;

      public void Attach()
      {
         if  (!IsAttached)
         {
            IsAttached = true;
            GLMouse.Register(OnMouse, EMouse.Moving|EMouse.Wheeling|EMouse.Leftup);
            KeyNotify.Listen(KeyNotify.EClient.Main, KeyWatch);
            MiscActors.Add(this);
            Lux.DisablePick = true;
         }
      }
      public void Detach()
      {
         if  (IsAttached)
         {
            IsAttached = false;
            GLMouse.Unregister(OnMouse);
            KeyNotify.StopListening(KeyWatch);
            MiscActors.Remove(this);
            OnDetach?.Invoke();
            Lux.DisablePick = false;
         }
      }
      public override void Draw()
      {
         var b0 = mSelectionOutline.OriginalOutline.ExactBound;
         var b1 = b0;
         b1.Union(GLMouse.Pos2D);

         Lux.Layer = ELayer.Edit;
         Lux.Color = new Color32("#FFFF4080");
         Lux.DrawPline(Pline.MakeRectangle(b1));

         // The grid preview and count label appear only once the cursor lies beyond the
         // selection's bound on both axes; the count adds one for the original selection.
         if(b1.Width > b0.Width && b1.Height > b0.Height)
         {
            var mousePt = GLMouse.Pos2D;
            var (newPlacements,rc,cc) = GetNewPlacements(mousePt);

            if(newPlacements != null && newPlacements.Count > 0)
            {
               foreach(var np in newPlacements)
               {
                  foreach(var p in mSelectionOutline.OriginalOutline.Plines)
                  {
                     Lux.DrawPline(p.Clone().Move(np));
                  }
               }
               Lux.Layer = ELayer.Draw;
               Lux.DrawBillboardText($"{rc}({"列"})x{cc}({"行"}) = {newPlacements.Count + 1} {"个"}", (mousePt + new Vector2(0,(mousePt.Y < b0.YMin) ? -50 : 20)).ToPoint3(), 16);
            }
         }
      }

      (List<Vector2> newPlacements,int rows,int cols) GetNewPlacements(Point2 ptMouse)
      {
         var b0 = mSelectionOutline.OriginalOutline.ExactBound;
         var b1 = b0;
         b1.Union(ptMouse);
         var xStep = mXStep0;
         var yStep = mYStep0;
         if(b1.Width < b0.Width || b1.Height < b0.Height)
            return (null,0,0);
         // Two grids are compared: X stepped by mXStep0 with Y by mYStep1, or X by mXStep1 with Y
         // by mYStep0. The larger cell count wins, and a tie goes to the first when the region is
         // wider than tall. Example: extra width 250 and height 100 with steps 110/60 give 3x2 =
         // 6, while 120/40 give 3x3 = 9, so the second pair is used.
         int r0 = (int)((b1.Width - b0.Width) / mXStep0) + 1;
         int c0 = (int)((b1.Height - b0.Height) / mYStep1) + 1;
         int r1 = (int)((b1.Width - b0.Width) / mXStep1) + 1;
         int c1 = (int)((b1.Height - b0.Height) / mYStep0) + 1;
         int rows,cols;
         if(r0 * c0 > r1 * c1 || (r0*c0==r1*c1 && b1.Height < b1.Width))
         {
            rows = r0;
            cols = c0;
            yStep = mYStep1;
         }
         else
         {
            rows = r1;
            cols = c1;
            xStep = mXStep1;
         }
         var newPlacements = new List<Vector2>();
         // Copies extend left or down when the cursor is left of or below the selection, otherwise
         // right or up.
         double dirX = (ptMouse.X < b0.XMin) ? -1 : 1;
         double dirY = (ptMouse.Y < b0.YMin) ? -1 : 1;
         for(int r = 0; r < cols; ++r)
         {
            for(int c = 0; c < rows; ++c)
            {
               // Offset (0,0) is skipped because the selection already fills that cell.
               if(r == 0 && c == 0)
                  continue;
               newPlacements.Add(new Vector2(c * xStep * dirX, r * yStep * dirY));
            }
         }
         return (newPlacements,cols,rows);
      }

      void InIt()
      {
         mSelectionOutline = new NestOutline(mPcmts.Select(a => a.Tech.NestOutline.Xformed(a.Xfm)));
         // In common-line mode the steps come from the KWOutline's no-fit polygon against itself
         // instead of that of the full outline.
         var outline = mCommonline ? mSelectionOutline.KWOutline.ComputeNFP(mSelectionOutline.KWOutline) : mSelectionOutline.ComputeNFP(mSelectionOutline);
         Outline.GetStepValues(outline, out mXStep0, out mYStep0, out mXStep1, out mYStep1);
      }
      bool KeyWatch(Key key)
      {
         if(key == Key.Escape)
         {
            Detach();
            return true;
         }
         return false;
      }
      void OnMouse(EMouse em)
      {
         if (em == EMouse.Moving)
         {
            Redraw();
            return;
         }
         if(em == EMouse.Leftup || (mDrag && em == EMouse.Wheeling))
         {
            var (newPlacements,_,_) = GetNewPlacements(GLMouse.Pos2D);
            if(newPlacements != null)
            {
               var added = new List<FlatArranger.Placement>();
               foreach(var np in newPlacements)
               {
                  foreach(var p in mPcmts)
                  {
                        var newp = new FlatArranger.Placement(p.Tech,p.Pt + np,p.Angle,p.Mirrored);
                        mFa.Children.Add(newp);
                        added.Add(newp);
                  }
               }
               // Without common-line, colliding copies are removed; collisions are recomputed
               // first so IsColliding is current, and again afterwards so existing placements drop
               // flags caused by removed copies.
               if(!mCommonline)
               {
                  mFa.RecomputeCollisions();//make sure collisions are refreshed
                  foreach(var x in added)
                  {
                     if(x.IsColliding)
                        mFa.Children.Remove(x);
                  }
                  mFa.RecomputeCollisions();//also refresh the children that were originally there that may collide with the fill parts
               }
            }
            // The stepper detaches and sets an undo mark after any commit, even one that added no
            // copies.
            Detach();
            Undo.Mark("Fill region");
            GLMouse.Handled = true;
         }
      }
   }
}
