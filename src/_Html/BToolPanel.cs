/*
 * Shows a set of tools as clickable outline shapes in a wrapping, scrollable panel, each with a
 * caption and, when ShowPriority is set, a priority badge. Each Item holds one tool's issue,
 * selection and preview flags and restyles its Path whenever one of them changes. Setting Items or
 * Scaling only enables mTimer; Repaint turns it off again and rebuilds every visual from scratch,
 * storing the new Path and badge back on each Item. Mouse clicks and hovers on a shape pass
 * through SelectedPath and PreviewPath, which drop tools with serious issues before setting
 * SelectedTool or PreviewTool and firing a property change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Flux {
   using Path = System.Windows.Shapes.Path;
   [PStatic]
   public partial class BToolPanel : ScrollViewer, INotifyPropChanged {
      /// <summary>
      /// Path and PriorityUI are assigned by Repaint, so UpdatePath and UpdatePriorityUI do nothing
      /// until the panel has been drawn once.
      /// </summary>
      public class Item {
         public Item(BTool tool) => Tool = tool;
         public BTool Tool;
         EBATIssue _issue;
         bool _selected,_preview;
         public string Group;
         public bool IsAlreadyUsed;
         public Border PriorityUI; // When UI, for easy update.
         public Path Path;
         public EBATIssue Issue { get => _issue; set {
            if (BA.Set(ref _issue,value)) UpdatePath();
         } }
         /// <summary>
         /// Besides restyling, a newly selected shape is scrolled into view.
         /// </summary>
         public bool IsSelected { get => _selected; set {
            if (BA.Set(ref _selected,value)) {
               UpdatePath();
               Path?.BringIntoView();
            }
         } }
         public bool IsPreview { get => _preview; set {
            if (_preview!=value) {
               _preview=value;
               UpdatePath();
            }
         } }
         /// <summary>
         /// A selected item is always LightBlue, even with an issue; otherwise any issue gives a
         /// transparent fill and a gray stroke, so the shape shows as a gray outline only.
         /// </summary>
         void UpdatePath() {
            if (Path==null) return;
            if (IsPreview || IsSelected) Path.StrokeThickness=1.5; else Path.StrokeThickness=0.5;
            if (IsSelected) Path.Fill=System.Windows.Media.Brushes.LightBlue;
            else if (Issue!=0) Path.Fill=System.Windows.Media.Brushes.Transparent; // Don't change color.
            else if (IsAlreadyUsed) Path.Fill=FBrush.UsedTool;
            else Path.Fill=System.Windows.Media.Brushes.White;
            Path.Stroke = (Issue==0)? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Gray;
         }
         /// <summary>
         /// Assumes the Border's child is the StackPanel with two TextBlocks that Repaint builds.
         /// With stock, NPenalty 2 shows "-  3  +" over the length in mm, with background
         /// Colors[2].
         /// </summary>
         public void UpdatePriorityUI() {
            Border br = PriorityUI;
            if (br==null) return;
            StackPanel sp = (StackPanel)br.Child;
            TextBlock t1 = (TextBlock)sp.Children[0];
            TextBlock t2 = (TextBlock)sp.Children[1];
            if (Tool.InventoryLen>0) {
               sp.Margin=new Thickness(0);
               br.BorderThickness=new Thickness(0);
               t1.Text = $"-  {Tool.NPenalty+1}  +";
               t2.Text = $"{Tool.InventoryLen} mm";
               br.Background = Colors[Tool.NPenalty];
               br.ToolTip = 1160.XL();
            } else {
               sp.Margin=new Thickness(-1);
               br.BorderThickness=new Thickness(1);
               br.BorderBrush=brEmpty;
               br.Background = System.Windows.Media.Brushes.Transparent;
               t1.Text = t2.Text = "";
               br.ToolTip = 1150.XL();
            }
         }
      }
      /// <summary>
      /// Kind is compared first for every sort key except VWidth; for VWidth it only breaks ties
      /// after the width itself.
      /// </summary>
      public class ItemComparer : IComparer<Item> {
         readonly ESort mSortBy;
         public ItemComparer(ESort sort) => mSortBy=sort;
         public int Compare(Item i1,Item i2) {
            BTool a=i1.Tool, b=i2.Tool;
            int c = a.Kind-b.Kind;
            if (mSortBy!=ESort.VWidth && c!=0) return c;
            double d = 0, e = 0;
            switch (mSortBy) {
               case ESort.Height:   d = a.Height;        e = b.Height; break;
               case ESort.Name:     return BStringExtensions.Compare(a.Name,b.Name);
               case ESort.Shape:    return BStringExtensions.Compare(a.Group,b.Group);
               case ESort.Radius:   d = a.GetRadius();   e = b.GetRadius(); break;
               case ESort.Angle:    d = a.GetAngle();    e = b.GetAngle(); break;
               case ESort.VWidth:   d = a.GetVWidth();   e = b.GetVWidth(); break;
               case ESort.Priority: d = a.NPenalty;      e = b.NPenalty; break;
               case ESort.Inventory:d = a.InventoryLen;  e = b.InventoryLen; break;
            }
            // Mapping NaN to 999 places tools without this value after those whose value is below
            // 999, instead of letting NaN comparisons scramble the order.
            if (d.IsNaN()) d=999; // NaN is useful when prop on a tool doesn't match other tools.
            if (e.IsNaN()) e=999;
            // When the values are not EQ, they decide the order; otherwise the order falls back to
            // kind, then group, then name.
            if (!d.EQ(e)) return d.CompareTo(e);
            if (c!=0) return c;
            int r = BStringExtensions.Compare(a.Group,b.Group);
            return (r!=0)? r : BStringExtensions.Compare(a.Name,b.Name);
         }
      }
      public enum ESort { Height, Name, Shape, Radius, Angle, VWidth, Priority, Inventory, }

      List<Item>  mItems;
      public bool NoPreview, AllowReselect, ShowPriority;
      public Action<BTool,bool> InventoryAdder;
      BTool       mPreviewTool;
      /// <summary>
      /// Find returns _dummy for a null or unlisted tool, so clearing the old flag or setting the
      /// new one never throws; the flag just lands on the throwaway item.
      /// </summary>
      public BTool PreviewTool { get => mPreviewTool; private set {
         if (mPreviewTool==value) return;
         Find(mPreviewTool).IsPreview=false;
         Find(mPreviewTool=value).IsPreview=true;
         PFire(EProp.Preview);
      } }
      /// <summary>
      /// Shared sink for flag changes on tools that are not in mItems; its Path stays null, so its
      /// UpdatePath returns at once.
      /// </summary>
      static readonly Item _dummy = new Item(null);
      Item Find(BTool tool) => (mItems.FirstOrDefault(a => a.Tool==tool))??_dummy;
      [PStatic]public static double sScale = 0.75;
      double      mScaling;
      BTool       mSelectedTool;
      PropChangedHandler mPCHandler;

      /// <summary>
      /// Replaces any issue the item had: KNoRes when the tool has no stock, otherwise none.
      /// </summary>
      public void UpdatePriorityUI(BTool tool) {
         Item it = mItems.FirstOrDefault(a => a.Tool==tool);
         if (it!=null) {
            it.UpdatePriorityUI();
            it.Issue = (tool.InventoryLen==0)? EBATIssue.KNoRes : 0;
         }
      }
      static readonly Brush brEmpty = BA.Clr(180,180,188).ToBrush();
      public static Brush[] Colors = new Brush[] {
         BA.Clr(4289253517U).ToBrush(),BA.Clr(4288463845U).ToBrush(),BA.Clr(4294226307U).ToBrush(),BA.Clr(4294102368U).ToBrush(),
         BA.Clr(4289575370U).ToBrush(),BA.Clr(4293764774U).ToBrush(),BA.Clr(4288536795U).ToBrush(),BA.Clr(4293041355U).ToBrush(),
         BA.Clr(4292400537U).ToBrush(),BA.Clr(4290491135U).ToBrush(),
      };
      /// <summary>
      /// The list is copied, so later changes to the caller's list do not reach the panel until
      /// Items is set again.
      /// </summary>
      public List<Item> Items { get => mItems; set {
         mItems = value.ToList(); // Copy.
         mTimer.IsEnabled = true;
      } }
      public double Scaling { get => mScaling; set {
         if (BA.Set(ref mScaling,value)) mTimer.IsEnabled=true;
      } }
      public BTool SelectedTool { get => mSelectedTool; set {
         if (mSelectedTool==value) return;
         Find(mSelectedTool).IsSelected=false;
         Find(mSelectedTool=value).IsSelected=true;
         PFire(EProp.Selection);
      } }
      Path mSelectedPath;
      /// <summary>
      /// Clicking the current path again is ignored unless AllowReselect is set. The tool is
      /// selected only if its issue shares no flag with any entry of mSeriousIssues.
      /// </summary>
      Path SelectedPath { set {
         if (mSelectedPath==value && !AllowReselect) return;
         mSelectedPath = value;
         if (mSelectedPath!=null) {
            Item it = (Item)mSelectedPath.Tag;
            if (mSeriousIssues.All(a => (a & it.Issue)==0)) SelectedTool = it.Tool;
         }
      } }
      Path mPreviewPath;
      readonly EBATIssue[] mSeriousIssues = new EBATIssue[] { EBATIssue.KNotActive, EBATIssue.KNotArmed, EBATIssue.KStockTooSmall, EBATIssue.KOverlaps, EBATIssue.KNoLink, EBATIssue.KOverweight, };
      /// <summary>
      /// Unlike SelectedPath, this dereferences the path's Tag without a null check. Hem-block
      /// tools whose only issue is KBlockHemm are never previewed.
      /// </summary>
      Path PreviewPath { set {
         if (mPreviewPath==value) return;
         Item it = (Item)(mPreviewPath=value).Tag;
         if (it.Tool.IsHemBlock && it.Issue==EBATIssue.KBlockHemm) return;
         if (mSeriousIssues.All(a => (a & it.Issue)==0)) PreviewTool = it.Tool;
      } }
      readonly WrapPanel mPanel;

      #region Events
      /// <summary>
      /// With no stock, a click calls InventoryAdder with true; with stock, a Ctrl-click calls it
      /// with false. Either way the badge and issue are refreshed. Otherwise a click on the left
      /// half lowers NPenalty and one on the right half raises it, clamped to 0..4. At 4, a
      /// right-click leaves it at 4 and returns without selecting or firing.
      /// </summary>
      void OnAdjustPriority(object sender,MouseButtonEventArgs e) {
         Border br=(Border)sender;
         Item it=(Item)br.Tag;
         if (it.Tool.InventoryLen==0) {
            InventoryAdder?.Invoke(it.Tool,true);
            UpdatePriorityUI(it.Tool);
            return;
         }
         if (UI.CtrlPressed) {
            InventoryAdder?.Invoke(it.Tool, false);
            UpdatePriorityUI(it.Tool);
            return;
         }
         bool l = e.GetPosition(br).X<br.ActualWidth/2;
         int pen = (it.Tool.NPenalty+(l?-1:1)).Clamp(0,4);
         if (it.Tool.NPenalty==pen) return;
         // The tool is selected before its penalty changes, so Selection fires before Priority.
         SelectedTool = it.Tool;
         it.Tool.NPenalty=pen;
         br.Background = Colors[pen];
         StackPanel sp = (StackPanel)br.Child;
         TextBlock t1=(TextBlock)sp.Children[0];
         t1.Text=$"-  {pen+1}  +";
         PFire(EProp.Priority);
      }
      readonly DispatcherTimer mTimer;
      /// <summary>
      /// Discards all existing visuals and rebuilds one bordered stack per item in mItems order.
      /// </summary>
      void Repaint(object sender,System.EventArgs e) {
         mTimer.IsEnabled=false;
         mPanel.Children.Clear();
         FrameworkElement selected=null;
         Brush used = FBrush.UsedTool;
         Matrix2 mxS = Matrix2.Scaling(mScaling);
         foreach (Item it in mItems) {
            BTool tool = it.Tool;
            // The shape is cloned before scaling, so the tool's own polylines stay untouched. It
            // is then mirrored and shifted by the scaled bound's XMin and YMax so the geometry
            // begins at zero.
            Pline[] pus = tool.Shape.Select(a => a.Clone().Xform(mxS)).ToArray();
            Bound2 bd = new Bound2(pus);
            Matrix2 xfm = Matrix2.VMirror * Matrix2.Translation(-bd.XMin,bd.YMax);
            pus.ForEach(a=>a.Xform(xfm));
            Path path  = new Path {
               StrokeThickness = .5,
               Data = pus.ToGeometry(FillRule.EvenOdd),
               Margin = Geo.Thk(0,2,0,2),
               Fill = (it.Issue==0)? (it.IsAlreadyUsed? used:System.Windows.Media.Brushes.White) : System.Windows.Media.Brushes.Transparent,
               Stroke = (it.Issue==0)? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Gray,
               HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
               Tag = it
            };
            path.MouseDown += (s, _) => SelectedPath=(Path)s;
            if (!NoPreview) path.MouseEnter += (s, _) => PreviewPath=(Path)s;
            // Links the existing selection to the new path. AllowReselect is saved and restored so
            // the flag keeps its value after this call.
            if ((it.Tool)==mSelectedTool) {
               bool sv = AllowReselect;
               AllowReselect=false;
               SelectedPath = path;
               AllowReselect = sv;
            }
            it.Path=path;
            // Sets the fields directly rather than through the setters, so a rebuild fires no
            // Selection or Preview event.
            if (it.IsSelected) mSelectedTool=mPreviewTool=tool;
            Border pri = null;
            if (ShowPriority) {
               StackPanel spp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
               spp.Add(new TextBlock { TextAlignment = System.Windows.TextAlignment.Center, Margin = Geo.Thk(0,0,0,-1) });
               spp.Add(new TextBlock { TextAlignment = System.Windows.TextAlignment.Center });
               pri = new Border { CornerRadius = new CornerRadius(5), Width = 64, Tag = it, Child = spp };
               pri.MouseDown += OnAdjustPriority;
               it.PriorityUI = pri;
               it.UpdatePriorityUI();
            }
            // Upper tools stack badge, caption and shape from the top and align to the top; others
            // stack in reverse order and align to the bottom.
            bool up = it.Tool.IsUpper;
            TextBlock tb = new TextBlock { Text = it.Tool.DisplayText, HorizontalAlignment = HorizontalAlignment.Center,
               TextAlignment = System.Windows.TextAlignment.Center, Margin = Geo.Thk(2,up?2:1,2,up?1:2)
            };
            StackPanel sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
            if (up) {
               if (pri!=null) sp.Add(pri);
               sp.Add(tb).Add(path);
            } else {
               sp.Add(path).Add(tb);
               if (pri!=null) sp.Add(pri);
            }
            Border b = new Border {
               Margin=Geo.Thk(4),
               Child = sp,
               Tag = it,
               VerticalAlignment = it.Tool.IsUpper? VerticalAlignment.Top : VerticalAlignment.Bottom
            };
            ToolTipService.SetInitialShowDelay(b,700);
            // WPF raises ToolTipOpening only when ToolTip is non-null. OnTooltipOpening then
            // replaces this text with the real panel.
            b.ToolTip = "?";
            b.ToolTipOpening += OnTooltipOpening;
            if (it.IsSelected) selected=b;
            mPanel.Children.Add(b);
         }
         selected?.BringIntoView();
      }
      /// <summary>
      /// Builds the tooltip only when it opens. Any issue text and a separator come first, followed
      /// by the tips from the first Glob that GetFor returns for the tool.
      /// </summary>
      static void OnTooltipOpening(object sender,System.Windows.Controls.ToolTipEventArgs e) {
         Item it = (Item)((Border)sender).Tag;
         List<GElement> lg = new List<GElement>();
         if (it.Issue!=0) {
            lg.Add(new GInfo(EGTag.Problem,it.Issue.XL()));
            lg.Add(new GSeparator(EGTag.None));
         }
         Glob gl = Glob.GetFor(it.Tool)[0];
         gl.GetTips(gl.TempSet = lg);
         ((Border)sender).ToolTip = new TooltipPanel(lg);
      }
      #endregion
      #region INotifyPropChanged
      public void PWatch(PropChangedHandler h, [CallerFilePath] string f="", [CallerLineNumber] int n=0) => BA.PWatch(ref mPCHandler,h,f,n);
      public void PUnwatch(PropChangedHandler h) => BA.PUnwatch(ref mPCHandler,h);
      public void PFire(EProp prop) => mPCHandler.Fire(this,prop);
      #endregion
   }
}
