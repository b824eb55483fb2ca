/*
 * View models for the scene that previews the selected part or layout beside the job bar. AuxVM is
 * added to MiscActors while a tab needs it and lays its items out in a grid of transformed
 * children. Clicks in that grid switch tabs and select the clicked part or pattern. PatternVM
 * draws one pattern's sheet with a number badge and recolours one part's drawing. LabeledDrawingVM
 * wraps a drawing with an index and count label. AuxVM keeps a Drawing2-to-DrawingVM cache that
 * patterns and labels share, so a fill colour set by PatternVM stays until ResetDrawingFill.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using Flux.Controls;

namespace Flux
{
   public partial class JobBar
   {
      /// <summary>
      /// Root view model with no model of its own. Its children are XfmVModel wrappers placed by
      /// PrepareGrid.
      /// </summary>
      private class AuxVM: VModel
      {
         private readonly JobEditor mEditor;
         private List<XfmVModel> mChildren = new List<XfmVModel>();
         /// <summary>
         /// Cache that gives each drawing a single DrawingVM with the Nested skin. Entries survive
         /// Clear.
         /// </summary>
         private Dictionary<Drawing2, DrawingVM> mDwgVMMap = new Dictionary<Drawing2, DrawingVM>();
         private bool mAttached= false;
         public AuxVM(JobEditor editor) :base(null)
         {
            mEditor = editor;
         }
         /// <summary>
         /// Attach and Detach do nothing when already in that state, so repeated tab switches never
         /// add the model to MiscActors twice.
         /// </summary>
         public void Attach() 
         { 
            if (!mAttached) 
            { 
               MiscActors.Add(this);
               mAttached = true; 
            } 
         }
         public void Detach() 
         { 
            if (mAttached) 
            { 
               MiscActors.Remove(this);
               mAttached= false; 
            } 
         }
         /// <summary>
         /// Each child is told it was removed before the list is emptied.
         /// </summary>
         public void Clear()
         {
            if (mChildren.Count > 0)
            {
               foreach (var c in mChildren) { c.Removed(this); }
               mChildren.Clear();
            }
         }
         /// <summary>
         /// Maps the mouse position into each child's local coordinates through the inverse of its
         /// transform and tests it against that child's outline. The first hit selects the pattern
         /// or part in the job bar, posts a focus request and returns true. It returns false when
         /// detached, when there are no children, or when nothing is hit.
         /// </summary>
         public bool PickInGrid()
         {
            if (!mAttached || mChildren.Count == 0) { return false; }
            var p = GLMouse.Pos2D;
            foreach (var child in mChildren)
            {
               Point2 ptInChild = p * (Matrix2)child.Xfm.GetInverse();
               if (child.Child is PatternVM patternVM)
               {
                  // A Contains result of 1 counts as inside. For a pattern, the test uses its
                  // sheet outline.
                  if (patternVM.Pattern.Layout.SheetOutline.Contains(ptInChild, 0) == 1)
                  {
                     JobBar.It.CurrentTab = JobBar.ETab.Patterns;
                     JobBar.It.SelectPattern(patternVM.Pattern);
                     BA.UIPost(()=> { JobBar.It.cPatternsList.Focus(); });
                     return true;
                  }
               }
               if (child.Child is DrawingVM dwgVM)
               {
                  if (dwgVM.Dwg.OuterPlinesStd.Any(a => a.Contains(ptInChild, 0) == 1))
                  {
                     if (JobBar.It.CurrentTab == JobBar.ETab.Parts) 
                     { 
                        // On the Parts tab, a Ctrl-click makes the part the primary selection
                        // instead of selecting it.
                        if (UI.CtrlPressed) 
                        {
                           JobBar.It.MakePrimaryPart(dwgVM.Dwg.Owner);
                        }
                        else 
                        {
                           JobBar.It.SelectPart(dwgVM.Dwg.Owner);
                        }
                     }
                     else
                     {
                        JobBar.It.CurrentTab = JobBar.ETab.Parts;
                        JobBar.It.SelectPart(dwgVM.Dwg.Owner);
                     }
                     BA.UIPost(() => { JobBar.It.mPartsTable.Focus(); });
                     return true;
                  }
               }
               if (child.Child is LabeledDrawingVM ldwgVM)
               {
                  if (ldwgVM.Dwg.OuterPlinesStd.Any(a => a.Contains(ptInChild, 0) == 1))
                  {
                     JobBar.It.CurrentTab = JobBar.ETab.Parts; 
                     JobBar.It.SelectPart(ldwgVM.Dwg.Owner);
                     BA.UIPost(() => { JobBar.It.mPartsTable.Focus(); });
                     return true;
                  }
               }
            }
            return false;
         }
         /// <summary>
         /// A part whose state is below Invalid clears both the view and the editor's current part.
         /// With other selected parts, those parts are laid out on one grid. With none, every
         /// pattern that contains the part is shown, numbered by its 1-based position in
         /// Job.Patterns.
         /// </summary>
         public void ShowPart(NestPart part, List<NestPart> other)
         {
            if (part.State < NestPart.EStatus.Invalid)
            {
               mEditor.CurrentPart = null;
               Clear();
               return;
            }
            mEditor.CurrentPart = part;
            // The cut bound is inflated by a factor of 1.12 and then fitted into the free area
            // below the bar.
            var b = part.Part.CutTech.Bound.InflatedF(1.12);
            b = FitItemInBottom(b);
            Clear();
            // The main part's drawing is dropped from the cache, so any later GetDwgVM call for it
            // creates a new DrawingVM.
            mDwgVMMap.Remove(part.Part.Dwg);
            if (other.Count > 0)
            {
               var vms = other.Where(a => a.State >= NestPart.EStatus.Invalid).Select(p => new Tuple<VModel, Bound2>(GetDwgVM(p.Part.Dwg), p.Part.CutTech.Bound.InflatedF(1.12))).ToList();
               // frac is the largest scale at which every other part fits a grid cell. The main
               // bound is then inflated by 1.12 / frac so the main part appears at that same
               // scale. Example: frac 0.5 inflates by 2.24.
               double frac = ComputeGrid(b, vms).Item2;
               ResetDrawingFill();
               b = part.Part.CutTech.Bound.InflatedF(1.12 / frac);
               b = FitItemInBottom(b);
               PrepareGrid(b, vms);
            }
            else
            {
               List<Tuple<VModel, Bound2>> vms = [];
               for (int iPttrn = 0; iPttrn < mEditor.Job.Patterns.Count; ++iPttrn)
               {
                  var pttrn = mEditor.Job.Patterns[iPttrn];
                  if (pttrn.Elements.Any(a => a.Part == part))
                  {
                     var sz = pttrn.Sheet.Size;
                     // Each cell bound runs from 10% left of and 20% below the sheet to 110% of
                     // its size, leaving room around the sheet for its badge and label.
                     vms.Add(new (new PatternVM(pttrn, part, iPttrn + 1, GetDwgVM), new Bound2(-sz.X * 0.1, -sz.Y * 0.2, sz.X * 1.1, sz.Y * 1.1)));
                  }
               }
               if (vms.Count > 0) { PrepareGrid(b, vms); }
            }
            if (mChildren.Count > 0) { ChildAdded(); }
         }
         /// <summary>
         /// Builds one labelled entry per distinct drawing in the layout, counting repeated
         /// placements, and lays the entries out in order of part index.
         /// </summary>
         public void ShowLayout(Layout layout)
         {
            mEditor.CurrentLayout = layout;
            var b = layout.Bound.InflatedF(1.1);
            b = FitItemInBottom(b);
            Clear();
            var set = new Dictionary<Drawing2, LabeledDrawingVM>();
            foreach (var fl in layout.PartPlacements)
            {
               if (set.TryGetValue(fl.OriginalTech.Dwg, out var l)) { set[fl.OriginalTech.Dwg].Count++; }
               else 
               { 
                  Drawing2 dwg = fl.OriginalTech.Dwg;
                  // The owning NestPart is found by NestID; its index labels and orders the entry.
                  NestPart part = mEditor.Job.GetPart(dwg.Owner.Info.NestID);
                  set[fl.OriginalTech.Dwg] = new LabeledDrawingVM(GetDwgVM(dwg), part.Index);
               }
            }
            // Resets fills so colours set by an earlier PatternVM do not carry into this view.
            ResetDrawingFill();
            var vms = set.OrderBy(a => a.Value.PartIndex).Select(a => new Tuple<VModel, Bound2>(a.Value, a.Key.Bound.InflatedF(1.1))).ToList();
            PrepareGrid(b, vms);
            ChildAdded();
         }
         public override VModel GetChildVM(int n)
         {
            if (n >= 0 && n < mChildren.Count) { return mChildren[n]; }
            return null;
         }
         DrawingVM GetDwgVM(Drawing2 dwg)
         {
            if (!mDwgVMMap.TryGetValue(dwg, out DrawingVM dwgVM))
            {
               dwgVM = mDwgVMMap[dwg] = new DrawingVM(dwg) { Skin = EPartView.Nested };
            }
            return dwgVM;
         }
         /// <summary>
         /// The target box is the left half of the surface width and the height below the job bar.
         /// k is the scale that fits itemB into it. The scene bound is set so that itemB's centre
         /// lands on the target's centre. The returned bound is the item-space region that matches
         /// the target box. Example: a target of 800x600 and an item of 400x100 give k = min(2, 6)
         /// = 2 and a 400x300 result around the item centre.
         /// </summary>
         Bound2 FitItemInBottom(Bound2 itemB)
         {
            NPoint2 screenSize = new NPoint2(LuxPanel.It.Surface.Width, LuxPanel.It.Surface.Height);
            var b = new Bound2(0, 0, screenSize.X / 2, screenSize.Y - JobBar.It.ActualHeight);
            var k = Math.Min(b.Width / itemB.Width, b.Height / itemB.Height);
            var bcenter = b.Midpoint;
            var icenter = itemB.Midpoint;
            if (Lux.UIScene != null)
            {
               Lux.UIScene.Bound2 = new Bound2(icenter.X - bcenter.X / k, icenter.Y - bcenter.Y / k, icenter.X + (screenSize.X - bcenter.X) / k, icenter.Y + (screenSize.Y - bcenter.Y) / k);
            }
            return new Bound2(icenter.X - (b.Width) / (2*k), icenter.Y - (b.Height) / (2*k), icenter.X + (b.Width) / (2*k), icenter.Y + (b.Height) / (2*k));
         }
         /// <summary>
         /// Places item i in an m-by-m grid whose cells are mainB divided by m, filling rows left
         /// to right from the top row down. The grid starts at mainB.XMax, just right of the main
         /// area. Each child is centred in its cell and scaled about the cell centre by frac.
         /// Example: 5 items give m = 3, and item 4 lands at column 1, iy = 1, the middle row.
         /// </summary>
         double PrepareGrid(Bound2 mainB, List<Tuple<VModel, Bound2>> vms)
         {
            var (m, frac) = ComputeGrid(mainB, vms);
            double ex = mainB.Width / m;
            double ey = mainB.Height / m;
            for (int i = 0; i < vms.Count; ++i)
            {
               int ix = i % m;
               int iy = m - i / m - 1;
               Point2 gridPt = new Point2((ix + 0.5) * ex + mainB.XMax, (iy + 0.5) * ey + mainB.YMin);
               var childB = vms[i].Item2;
               var xfm = Matrix2.Translation(gridPt - (Point2)childB.Midpoint) * Matrix2.Scaling(gridPt, frac, frac);
               mChildren.Add(new XfmVModel("", xfm.ToMatrix3(), vms[i].Item1));
            }
            return frac;
         }
         (int, double) ComputeGrid(Bound2 mainB, List<Tuple<VModel, Bound2>> vms)
         {
            // m is at least 2 and otherwise ceil(sqrt(count)). frac is the smallest ratio that
            // fits every item's bound into a cell, capped at 1 so items are never enlarged.
            // Example: a 300-wide mainB, m = 2 and a 200-wide item give at most 300 / 400 = 0.75.
            int m = Math.Max(2, (int)Math.Ceiling(Math.Sqrt(vms.Count)));
            double frac = 1;
            foreach (var vm in vms)
            {
               var b = vm.Item2;
               frac = Math.Min(frac, Math.Min(mainB.Width / (b.Width * m), mainB.Height / (b.Height * m)));
            }
            return (m, frac);
         }

         /// <summary>
         /// Only fills that differ from the theme fill are written.
         /// </summary>
         void ResetDrawingFill()
         {
            foreach (var kvp in mDwgVMMap.Values)
            {
               if (kvp.FillColor != Theme.DrawingFill) { kvp.FillColor = Theme.DrawingFill; }
            }
         }
      }

      private class PatternVM: VModel
      {
         public readonly NestPattern Pattern;
         private readonly NestPart mPartOfInterest;
         /// <summary>
         /// Points at AuxVM's cache, so the drawings recoloured here are the same view models that
         /// other views reuse.
         /// </summary>
         private readonly Func<Drawing2, DrawingVM> mGetDwgVM;
         private readonly int mSeqNo;
         private readonly List<XfmVModel> mChildren;
         private int mPartCount;
         public PatternVM(NestPattern pattern, NestPart partOfInterest, int seqNo, Func<Drawing2, DrawingVM> getDwgVM) : base(null)
         {
            Pattern = pattern;
            mPartOfInterest = partOfInterest;
            mSeqNo = seqNo;
            mGetDwgVM = getDwgVM;
            mChildren = new List<XfmVModel>();
            CollectChildren();
         }
         /// <summary>
         /// Draws the sheet rectangle filled and outlined on translucent layers. A white circle at
         /// the top-left corner holds the 1-based sequence number, with a larger circle for numbers
         /// above 9. Below the sheet, a label reads 'count x qty': the placements of the part of
         /// interest, then the pattern quantity.
         /// </summary>
         public override void Draw()
         {
            var sz = Pattern.Layout.SheetSize;
            Pline pl = Pline.MakeRectangle(0, 0, sz.X, sz.Y);
            Lux.Layer = ELayer.Translucent;
            Lux.FillPline(pl);
            Lux.Layer = ELayer.Translucent2;
            Lux.DrawPline(pl);
            Point3 pt = new Point3(0, sz.Y, 0);

            Lux.Layer = ELayer.Inlay2;
            Lux.Color = Color32.White;
            Lux.DrawBillboardCircle(pt, mSeqNo > 9 ? 23 : 19);
            Lux.Layer = ELayer.Inlay1;
            Lux.DrawBillboardText(mSeqNo.ToString(), pt, 16);
            Lux.DrawBillboardText(mPartCount.ToString() + "x" + Pattern.Qty.ToString(), new Point3(sz.X / 2, 0, 0), new NPoint2(0, -20), 16);
         }
         public override VModel GetChildVM(int n)
         {
            if (n < mChildren.Count) { return mChildren[n]; }
            return null;
         }
         /// <summary>
         /// A placement whose drawing's NestID equals the part's UID is counted, and the first such
         /// match sets a bright fill. Because all placements of that drawing share one cached
         /// DrawingVM, that one assignment colours them all. Other drawings are reset to the theme
         /// fill.
         /// </summary>
         void CollectChildren()
         {
            foreach (var fl in Pattern.Layout.PartPlacements)
            {
               var dwgVM = mGetDwgVM(fl.OriginalTech.Dwg);
               if (fl.OriginalTech.Dwg.Owner.Info.NestID == mPartOfInterest.UID) 
               {
                  if (mPartCount == 0) { dwgVM.FillColor = Theme.GetABrightColor(0); }
                  ++mPartCount;
               }
               else
               {
                  dwgVM.FillColor = Theme.DrawingFill;
               }
               mChildren.Add(new XfmVModel("", fl.Xfm.ToMatrix3(), dwgVM));
            }
         }
      }

      private class LabeledDrawingVM: VModel
      {
         /// <summary>
         /// Label anchor at the bottom centre of the drawing's bound.
         /// </summary>
         private readonly Point3 mPt;
         private readonly DrawingVM mDwgVM;
         /// <summary>
         /// Incremented by ShowLayout for each further placement of the same drawing.
         /// </summary>
         public int Count;
         public readonly int PartIndex; /* for ordering */
         public LabeledDrawingVM(DrawingVM dwgVM, int partIndex): base(null)
         {
            mDwgVM = dwgVM;
            PartIndex= partIndex;
            Count = 1;
            var b = mDwgVM.Dwg.Bound;
            mPt = new Point3((b.XMin + b.XMax) / 2, b.YMin, 0);
         }
         public Drawing2 Dwg { get { return mDwgVM.Dwg; } }
         public override void Draw()
         {
            Lux.Layer = ELayer.Inlay1;
            // The label uses a 1-based index, for example '(3) x4'.
            Lux.DrawBillboardText("(" + (PartIndex + 1).ToString() + ") x" + Count.ToString(), mPt, new NPoint2(0, -20), 16);
         }
         public override VModel GetChildVM(int n)
         {
            return n == 0 ? mDwgVM : null;
         }
      }
   }
}
