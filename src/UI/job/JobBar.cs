/*
 * The job bar window, with Info, Sheets, Parts, Patterns and Summary tabs for editing a nest job,
 * running nesting and writing outputs. Setting CurrentTab is the hub: it lights one tab head,
 * shows the matching panel, prepares that tab's table or list, and attaches the AuxVM preview;
 * ETab.None collapses the content. Display manages the single instance mIt, which other code
 * reaches through It. Imports update the job and then refresh the parts table. Nesting runs in
 * modal windows with pattern change events unhooked meanwhile. An outside-click widget collapses
 * the bar unless it is disabled around dialogs.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Text.RegularExpressions;
using System.Media;
using System.Globalization;
using System.Windows.Threading;

namespace Flux
{
   public partial class JobBar: Window, IComponentConnector
   {
      /// <summary>
      /// The one live instance. It is set in the constructor and replaced or cleared by Display.
      /// </summary>
      private static JobBar mIt;
      /// <summary>
      /// Info through Summary map to mPanels[value - 1], so their order must match the panels array
      /// built in InIt.
      /// </summary>
      public enum ETab
      {
         None,
         Info,
         Sheets,
         Parts,
         Patterns,
         Summary,
         Last,
      }

      /// <summary>
      /// OnClosing cancels any close unless this is set, and only Display sets it.
      /// </summary>
      protected bool miManualClose = false;
      /// <summary>
      /// Set when sheets, tooling, part removal or collapsing may have changed patterns, so the
      /// list is rebuilt on the next visit.
      /// </summary>
      private bool mPatternsDirty = true;
      /// <summary>
      /// False until InitPatternsTab has built the list and hooked its handlers once.
      /// </summary>
      private bool mPatternInitDone = false;
      private NestJob mJob;
      private JobEditor mEditor;
      private NestJobModel mJobModel;
      private static IEnumerable<string> Corners = Enum.GetValues(typeof(ECorner)).OfType<ECorner>().Select(c => c.XL());

      private FrameworkElement[] mPanels;
      private OnClickOutside mCollapseWdg;
      private SheetsTable mSheetsTable;
      private PartsTable mPartsTable;

      private AuxVM mAuxVM = null;
      private Flux.Controls.FSpinBox mPartGapSpinBox;
      private EUnit mPrevUnit;

      /// <summary>
      /// mIt is assigned right after InitializeComponent because SetWindowPos returns early while
      /// mIt is null.
      /// </summary>
      public JobBar(JobEditor editor)
      {
         InitializeComponent();
         mIt = this;
         WindowStyle= System.Windows.WindowStyle.None;
         Owner = BA.MainWin;
         SetWindowPos();
         SetUIStrings();
         SetToolTips();
         cMainContentBorder.Background= FBrush.DlgBgrd;
         cMainContentBorder.BorderBrush= FBrush.DlgBorder;
         this.SetFont(Theme.EFont.Base);
         mEditor = editor;
         mJob= editor.Job;
         rEdit.Text = "XL2612".XL();
         rSettings.Text = "XL6448".XL();
         cSettingIcon.Source = UI.GetFluxImage("icons/32/settings.png");
         InIt();
         if (!Experimental.QuestNesting) { cQuestNesting.Visibility = Visibility.Collapsed; }
      }

      /// <summary>
      /// CurrentTab = None uses mCollapseWdg, mPanels and mAuxVM, so these are created before it is
      /// set.
      /// </summary>
      void InIt()
      {
         DataContext = mJobModel= new NestJobModel(mJob);
         mAuxVM = new AuxVM(mEditor);
         AddPartGapSpinBox();
         BuildTabStack();
         mPanels = new FrameworkElement[] { cInfoPanel, cSheetsPanel, cPartsPanel, cPatternPanel, cSummaryPanel };
         // Returns false and leaves the bar open when a menu is active, a modal dialog is up, or
         // the click picked a preview item. Otherwise it collapses the bar.
         mCollapseWdg = new OnClickOutside(this, _ =>
         {
            if (InputManager.Current.IsInMenuMode || BA.ModalDlgs.Any() || mAuxVM.PickInGrid()) { return false; }
            CurrentTab = ETab.None;
            return true;
         })
         { IsDisabled = true };
         CurrentTab = ETab.None;
         cPartsTableHost.Child = mPartsTable = new PartsTable(mJob);
         mPartsTable.TabIndex = 0;
         mPartsTable.SelectionChanged+= OnPartSelectionChanged;
         this.AllowDrop= true;
         DragOver += OnDragOver;
         Drop += OnPartsDrop;
         // With this permit, the part and layout import and export buttons are hidden and dropped
         // files no longer add parts.
         if (Permit.BoostTZLaser)
         {
            cAddAssembly.Visibility = cAddPartBtn.Visibility = cAddNestedLytBtn.Visibility = cImportCSV.Visibility = cSavePart.Visibility= cPartRemoveBtn.Visibility = cSaveLays.Visibility = Visibility.Collapsed;
            Drop -= OnPartsDrop;
         }
         // A sheet edit marks patterns dirty, refreshes the sheet preview and clears the layout
         // undo stacks.
         cSheetsTableHost.Child= mSheetsTable = new SheetsTable(mJob, () =>
         {
            mPatternsDirty = true;
            OnSheetSelectionChanged();
            mEditor.ClearAllLayoutUndostacks();
         });
         mSheetsTable.SelectionChanged += OnSheetSelectionChanged;
         mSheetsTable.TabIndex = 0;
         cCorners.ItemsSource= Corners;
         SetLaserPageCombo();
         UpdateTrumpfJobNo();
         cLaserPage.SelectionChanged+= LaserPageSelectionChanged;
         // On resize, the preview of the visible tab is rebuilt so its grid refits.
         SizeChanged+= (a,b) =>
         {
            if (CurrentTab == ETab.Parts) { OnPartSelectionChanged(); }
            else if (CurrentTab == ETab.Patterns) { OnPatternSelectionChanged(null, null); }
         };
      }

      void AddPartGapSpinBox()
      {
         // Starts from the model's Bridge in display units. Each change is written back through
         // mJobModel.Bridge, which converts it to stored units.
         mPartGapSpinBox= new Flux.Controls.FSpinBox(mJobModel.Bridge, 0, 50, 1, 1, false, -1, EGTag.None, false) { Width = 120, Height = 22 };
         _PartGapEditPanel.Children.Insert(0, mPartGapSpinBox);
         mPartGapSpinBox.ValueChanged+= (a,b) => { mJobModel.Bridge= mPartGapSpinBox.Value; };
      }

      /// <summary>
      /// Fills the combo with the machine's pages that leniently match material, thickness, film
      /// and surface treatment. Each item is tagged with its page and shows a comparison against
      /// the config. The config's current page is preselected by reference. Callers attach
      /// LaserPageSelectionChanged only after filling, so repopulating does not write to the
      /// config.
      /// </summary>
      void SetLaserPageCombo()
      {
         cLaserPage.Items.Clear();
         var config = mJob.Config;
         var pages = LaserDBBook.Get(config.Machine.Id).GetLenientPagesFor(config.Material, config.Thickness, config.Film, config.SurfaceTreatment, out int matchedLevels);
         foreach (LaserDBPage page in pages)
         {
            ComboBoxItem itm = new ComboBoxItem() { Tag = page, Content = CutUILib.MakeComparativeTextControl(page, (float)config.Thickness, config.Film, config.SurfaceTreatment, matchedLevels) };
            if ((object)page == config.LaserPage) { itm.IsSelected = true; }
            cLaserPage.Items.Add(itm);
         }
      }

      /// <summary>
      /// Returns the existing bar if it already serves this editor. Otherwise it detaches and
      /// closes that bar, setting miManualClose so OnClosing allows it. For a non-null editor it
      /// then shows a new bar, whose constructor sets mIt. Passing null only closes, and with no
      /// UI.App the result is null.
      /// </summary>
      public static JobBar Display(JobEditor editor)
      {
         if (UI.App == null) { return null; }
         if (mIt != null)
         {
            if (mIt.mEditor == editor) { return mIt; }
            mIt.mAuxVM.Detach();
            mIt.miManualClose = true;
            mIt.Close();
            mIt = null;
         }
         if (editor != null) { (new JobBar(editor)).Show(); }
         return mIt;
      }

      public ETab CurrentTab
      {
         get
         {
            // The current tab is whichever head glows; if none glows, the tab is ETab.None.
            var tab = cTabStack.Children.OfType<TabHeadControl>().FirstOrDefault(a => a.Glow);
            return (tab == null) ? ETab.None : tab.Tab;
         }
         set
         {
            foreach (var tab in cTabStack.Children.OfType<TabHeadControl>())
            {
               if (tab.Tab == value) { tab.Glow= true; }
               else { tab.Glow= false; }
            }
            // Outside-click collapse is active for every open tab and disabled for None.
            mCollapseWdg.IsDisabled = false;
            switch (value)
            {
               case ETab.None:
                  mCollapseWdg.IsDisabled = true;
                  cMainContent.Visibility = Visibility.Collapsed;
                  // Collapsing marks patterns dirty for the next visit, zooms the scene out,
                  // focuses the main window and detaches the preview.
                  mPatternsDirty= true;
                  Lux.UIScene?.ZoomExtents(0.2);
                  BA.MainWin.Focus();
                  mAuxVM.Detach();
                  break;
               case ETab.Info:
                  // A unit change since the last shown tab forces a full refresh with a new
                  // binding model. Otherwise only the laser pages are reloaded.
                  if (mPrevUnit != UI.Unit) { UpdateInfoTab(); } else { RefreshLaserPages(); }
                  cMainContent.Visibility = Visibility.Visible;
                  break;
               case ETab.Sheets:
                  cMainContent.Visibility = Visibility.Visible;
                  mSheetsTable.Prepare();
                  break;
               case ETab.Parts:
                  cMainContent.Visibility = Visibility.Visible;
                  mPartsTable.Prepare(mEditor.CurrentPart);
                  mAuxVM.Attach();
                  OnPartSelectionChanged();
                  break;
               case ETab.Patterns:
                  cMainContent.Visibility = Visibility.Visible;
                  mAuxVM.Attach();
                  // The list is rebuilt when the unit changed. An empty pattern list starts
                  // nesting, posted so it runs after this switch completes.
                  InitPatternsTab(mPrevUnit != UI.Unit);
                  if (mJob.Patterns.Count == 0) { BA.Post(DoNesting); }
                  break;
               case ETab.Summary:
                  cMainContent.Visibility = Visibility.Visible;
                  BuildSummary();
                  break;
            }
            foreach (var panel in mPanels)
            {
               panel.Visibility = Visibility.Collapsed;
            }
            if (value!= ETab.None)
            {
               // For example, Info = 1 shows panel 0. mPrevUnit is updated only when a tab is
               // shown, so each tab compares against the unit of the last shown one.
               mPanels[(int)value - 1].Visibility = Visibility.Visible;
               mPrevUnit = UI.Unit;
               Focus();
            }
            mEditor.Tab = (int)value;
            RefreshNavigationPanel();
         }
      }

      public static JobBar It
      {
         get { return mIt; }
      }

      public NestJob Job
      {
         get { return mJob; }
      }

      /// <summary>
      /// Adds parts from each assembly file under an hourglass and reports failed file names in
      /// red. The parts table is refreshed unless every file failed.
      /// </summary>
      public void AddAssemPartsToJob(IList<string> files)
      {
         var failedFiles = new List<string>();
         using(new Hourglass())
         {
            foreach (var filepath in files)
            {
               if (!mJob.AddPartsFromAssembly(filepath)) { failedFiles.Add(System.IO.Path.GetFileName(filepath)); }
            }
         }
         var failCount = failedFiles.Count;
         if (failCount >0) { FX.Out(EOut.Red, "XL9043".XLFormat(string.Join(", ", failedFiles))); }
         if (files.Count != failCount) { UpdatePartsTable(); }
      }

      /// <summary>
      /// Duplicate files are held back, and after one Yes/No prompt listing them they are added
      /// with the duplicate check off. setPartProperties receives each file's index in files, so
      /// callers can map back to their own data. New parts then get tooling prepared. Rotation and
      /// grain are set automatically only when no callback was given, so callback values are not
      /// overwritten.
      /// </summary>
      public void AddParts(IList<string> files, bool checkForDuplicates, Action<int /*index in the files list */, NestPart> setPartProperties)
      {
         var newlyAdded = new List<NestPart>();
         var dups = new List<int>();
         using (new Hourglass())
         {
            for (int i = 0; i < files.Count; i++)
            {
               var path = files[i];
               var (part, hasDups) = mJob.CheckAndAddPart(path, checkForDuplicates);
               if (hasDups) { dups.Add(i); continue; }
               newlyAdded.Add(part);
               setPartProperties?.Invoke(i, part);
            }
         }
         // The prompt defaults to No, and any answer other than Yes drops the duplicates.
         if (dups.Count > 0 && MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultNo, "XL6377".XL(), "XL6063".XLFormat(dups.Select(a => System.IO.Path.GetFileName(files[a])).ToCSV()), this) == MsgBox.EResult.Yes)
         {
            using (new Hourglass())
            {
               foreach (var d in dups)
               {
                  NestPart part = mJob.CheckAndAddPart(files[d], false).part;
                  newlyAdded.Add(part);
                  setPartProperties?.Invoke(d, part);
               }
            }
         }
         if (newlyAdded.Count > 0)
         {
            using (new Hourglass())
            {
               foreach (NestPart newPart in newlyAdded) { newPart.PrepTooling(); }
            }
            if (setPartProperties == null)
            {
               foreach (NestPart newPart in newlyAdded) { newPart.AutoSetRotationAndGrain(); }
            }
            UpdatePartsTable();
            // Existing layout undo history is cleared once the part list changes.
            mEditor.ClearAllLayoutUndostacks();
         }
      }

      /// <summary>
      /// Adds a nested layout from each file and lists failures in red. If every file failed,
      /// nothing is refreshed. Otherwise new sheets cause the last sheet to be selected, the first
      /// pattern is selected when none is, and the parts table is updated.
      /// </summary>
      public void AddNestedLytToJob(IList<string> files)
      {
         int prevCount = mJob.Sheets.Count;
         List<string> failedFiles = new List<string>();
         foreach (var filepath in files)
         {
            if (!mJob.CheckAndAddNestedLyt(filepath)) { failedFiles.Add(System.IO.Path.GetFileName(filepath)); }
         }
         var failCount = failedFiles.Count;
         if (failCount > 0) { FX.Out(EOut.Red, "XL9041".XLFormat(string.Join(", ", failedFiles))); }
         if (files.Count == failCount) { return;  }
         if (mJob.Sheets.Count > prevCount) { mSheetsTable.Refresh(mJob.Sheets.Count - 1); }
         if (cPatternsList.SelectedIndex == -1) { cPatternsList.SelectedIndex = 0; }
         UpdatePartsTable();
      }

      /// <summary>
      /// Letter keys switch tabs and Escape collapses the bar; it returns false if the target is
      /// already current. PageUp and PageDown step to the previous or next item only while the
      /// navigation panel is visible and that arrow is black, which is how RefreshNavigationPanel
      /// marks an arrow as active.
      /// </summary>
      public bool HandleKey(Key key)
      {
         var tab = CurrentTab;
         switch (key)
         {
            case Key.I: tab = ETab.Info; break;
            case Key.S: tab = ETab.Sheets; break;
            case Key.P: tab = ETab.Parts; break;
            case Key.L: tab = ETab.Patterns; break;
            case Key.U: tab = ETab.Summary; break;
            case Key.Escape: tab = ETab.None; break;
            case Key.PageDown:
            {
               if (cNavPanel.Visibility == Visibility.Visible && cNextItem.Foreground == Brushes.Black)
               {
                  MoveToNextItem(false);
                  return true;
               } else { return false; }
            }
            case Key.PageUp:
            {
               if (cNavPanel.Visibility == Visibility.Visible && cPrevItem.Foreground == Brushes.Black)
               {
                  MoveToNextItem(true);
                  return true;
               } else { return false; }
            }
         }
         if (tab == CurrentTab) { return false; }
         CurrentTab = tab;
         return true;
      }

      public static void SetWindowPos()
      {
         if (mIt == null) { return; }
         // Dashboard width is half of the main width beyond 1000, clamped to 300..350. Example:
         // width 1500 gives 250, raised to 300; width 1800 gives 400, lowered to 350. The bar sits
         // right of the dashboard at the top, is at most half the main height tall, and leaves 50
         // units at the right.
         var dashWidth = Math.Max(300.0,Math.Min(350.0,(BA.RCMain.Width - 1000) * 0.5));
         mIt.Left = BA.RCMain.XMin + dashWidth;
         mIt.Top = BA.RCMain.YMin;
         mIt.MaxHeight = BA.RCMain.Height * 0.5;
         mIt.cPartsTableHost.MinWidth = Math.Min(1000.0, BA.RCMain.Width - dashWidth - 200);
         mIt.MaxWidth = BA.RCMain.Width - dashWidth - 50;
      }

      /// <summary>
      /// Replaces the binding model so every bound field re-reads in the current unit. It then
      /// resyncs the spin box and repopulates the laser pages with the handler detached.
      /// </summary>
      public void UpdateInfoTab()
      {
         DataContext = mJobModel = new NestJobModel(mJob);
         mPartGapSpinBox.Value = mJobModel.Bridge;
         cLaserPage.SelectionChanged -= LaserPageSelectionChanged;
         var config = mJob.Config;
         cMachine.Text = config.Machine.Name;
         SetLaserPageCombo();
         cLaserPage.SelectionChanged += LaserPageSelectionChanged;
         DocumentTab.It.UpdateTab();
      }

      private void LaserPageSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // An item tagged with a page stores page.Used() in the config. Any other selection sets
         // the laser page to null.
         mJob.Config.LaserPage = cLaserPage.SelectedItem is ComboBoxItem itm && itm.Tag is LaserDBPage page ? page.Used() : null;
      }

      /// <summary>
      /// With a valid row, shows the part's file name and, for a part at or above Invalid that has
      /// cut tech, an estimated time. On the Parts tab the preview shows the row's part together
      /// with the other selected rows; on other tabs only the editor's current part is set. Without
      /// a valid row, the editor part, the name and the preview are cleared.
      /// </summary>
      private void OnPartSelectionChanged()
      {
         if (mPartsTable.Row.Between(0, mJob.Parts.Count - 1))
         {
            var part = mPartsTable.Parts[mPartsTable.Row];
            cSelPartName.Text = part.Filename;
            // The AllElements estimate is read as milliseconds before formatting.
            if (part.State >= NestPart.EStatus.Invalid && part.Part.CutTech != null) { cSelPartTimeEstimate.Text = "XL6462".XLFormat(TimeSpan.FromMilliseconds(part.Part.CutTech.EstimateTimes()[EST.AllElements]).ToS()); }
            if (CurrentTab == ETab.Parts) 
            {
               mAuxVM.ShowPart(part, mPartsTable.SelectedRows.Except(mPartsTable.Row).Select(a => mPartsTable.Parts[a]).ToList());
            }
            else
            {
               mEditor.CurrentPart = part;
            }
         }
         else
         {
            mEditor.CurrentPart = null;
            cSelPartName.Text = "";
            mAuxVM.Clear();
         }
      }

      /// <summary>
      /// Keeps cPatternsList in step with Job.Patterns index for index. An added pattern gets a new
      /// item at the same index, and a removed pattern loses its item. Headings are then renumbered
      /// because sequence numbers shift.
      /// </summary>
      private void OnPatternsAddRemove(object sender, AListEventArgs e)
      {            
         if (e.Action == AListAction.Add)
         {
            cPatternsList.Items.Insert(e.Index, CreatePatternItem(mJob.Patterns[e.Index], e.Index + 1));
            RefreshPatternHeadings();
         }
         else if (e.Action == AListAction.Remove) { cPatternsList.Items.RemoveAt(e.Index); RefreshPatternHeadings(); }
      }

      private void OnPatternSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (cPatternsList.SelectedIndex >= 0)
         {
            // On the Patterns tab, the layout goes to the preview grid. Elsewhere it becomes the
            // editor's current layout directly.
            if (CurrentTab == ETab.Patterns) { mAuxVM.ShowLayout(mJob.Patterns[cPatternsList.SelectedIndex].Layout); } 
            else { mEditor.CurrentLayout = mJob.Patterns[cPatternsList.SelectedIndex].Layout; }
            cMoveDownBtn.IsEnabled = cPatternsList.SelectedIndex < cPatternsList.Items.Count - 1;
            cMoveUpBtn.IsEnabled = cPatternsList.SelectedIndex > 0;
         }
         else
         {
            mEditor.CurrentLayout = null;
            mAuxVM.Clear();
            cMoveDownBtn.IsEnabled = cMoveUpBtn.IsEnabled = false;
         }
      }

      /// <summary>
      /// Draws the selected sheet's preview. A rectangular sheet adds its outline, and any contours
      /// are added as well. With the even-odd rule, overlapping regions alternate between filled
      /// and empty. scale fits the sheet into 200 by 150; the negative Y scale flips it upright,
      /// and a stroke of 1/scale keeps the line about one unit wide. Example: a 3000 by 1500 sheet
      /// gives min(0.1, 0.0667) = 0.0667.
      /// </summary>
      private void OnSheetSelectionChanged()
      {
         if (mSheetsTable.Row < 0) { cSheetPreviewPanel.Visibility = Visibility.Collapsed; }
         else
         {
            cSheetPreviewPanel.Visibility = Visibility.Visible;
            var sheet = mJob.Sheets[mSheetsTable.Row];
            cSheetWidthTxt.Text = UI.ToSLen(sheet.Size.X);
            cSheetHeightTxt.Text = UI.ToSLen(sheet.Size.Y);
            var plines = new List<Pline>();
            if (sheet.IsRectangular) { plines.Add(Pline.MakeRectangle(new Bound2(sheet.Size))); }
            var contours = sheet.SheetContours;
            if (!contours.IsDefaultOrEmpty) { plines.AddRange(contours); }
            double scale = Math.Min(150 / sheet.Size.Y, 200 / sheet.Size.X);
            Border border= cSheetPreview;
            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path() { Fill= System.Windows.Media.Brushes.LightGray, Stroke=Brushes.DarkGray, StrokeThickness= 1/scale, Data = plines.ToGeometry(System.Windows.Media.FillRule.EvenOdd), LayoutTransform = new ScaleTransform(scale, -scale)};
            border.Child = path;
         }
      }

      /// <summary>
      /// A close not requested through Display is cancelled. A real close unhooks the pattern
      /// change handler.
      /// </summary>
      protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
      {
         if (!miManualClose) { e.Cancel = true; }
         else
         {
            mJob.Patterns.Changed -= OnPatternsAddRemove;
         }
      }

      /// <summary>
      /// Delete removes the selection on the visible tab when there is one. Other keys, and Delete
      /// with nothing selected, go to HandleKey unless they were typed into a TextBox.
      /// </summary>
      protected override void OnKeyDown(KeyEventArgs e)
      {
         if (e.Key == Key.Delete)
         {
            switch(CurrentTab)
            {
               case ETab.Sheets:
               {
                  if (mSheetsTable.SelectedRows.Any()) 
                  { 
                     mSheetsTable.DeleteSelectedSheet();
                     e.Handled = true;
                     return;
                  }
                  }
                  break;
               case ETab.Parts:
               {
                  if (mPartsTable.SelectedRows.Any())
                  { 
                     OnRemovePart(null,null);
                     e.Handled = true;
                     return;
                  }
                  }
                  break;
               case ETab.Patterns:
               {
                  if (cPatternsList.SelectedItems.Count > 0) 
                  { 
                     OnRemovePattern(null,null);
                     e.Handled = true;
                     return;
                  }
                  }
                  break;
            }
         }
         if (e.OriginalSource is not TextBox) { e.Handled = HandleKey(e.Key); }
      }

      private void OnMoveToNextItem(object sender, MouseButtonEventArgs e) { MoveToNextItem(false); }
      private void OnMoveToPrevItem(object sender, MouseButtonEventArgs e) { MoveToNextItem(true); }

      /// <summary>
      /// Tab head with a blurred alpha-mask copy of its icon behind the normal icon. Glow shows
      /// that copy and styles the head as the active tab.
      /// </summary>
      private class TabHeadControl: Border
      {
         public readonly ETab Tab;
         private Image mGlowImage;
         public TabHeadControl(ETab tab, string image, string caption, string tooltip)
         {
            Tab = tab;
            Focusable= false;
            BorderThickness = new Thickness(1, 0, 1, 0);
            Background = FBrush.NearWhite;
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            Grid grid = new Grid();
            Child = grid;
            grid.RowDefinitions.Add(new RowDefinition());
            mGlowImage = UI.GetUIIcon(image, 32, UI.EIconStyle.AlphaMask).ToImage(32);
            mGlowImage.Effect = new System.Windows.Media.Effects.BlurEffect { Radius = Theme.IconGlowRadius };
            mGlowImage.Visibility = Visibility.Hidden;
            Grid.SetRow(mGlowImage, 0);
            grid.Children.Add(mGlowImage);
            var mainImage = UI.GetUIIcon(image, 32, UI.EIconStyle.Normal).ToImage(32);
            Grid.SetRow(mainImage, 0);
            grid.Children.Add(mainImage);
            grid.RowDefinitions.Add(new RowDefinition());
            var tbCaption = new TextBlock() { Foreground = Brushes.Gray, Text=caption, HorizontalAlignment= System.Windows.HorizontalAlignment.Center, Margin= new Thickness(0,0,0,2)}.SetFont(Theme.EFont.Small);
            Grid.SetRow(tbCaption, 1);
            grid.Children.Add(tbCaption);
            grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            grid.ToolTip= Markdown.Render(tooltip, double.NaN, Theme.EFont.Small);
            grid.Margin = new Thickness(16, 4, 16, 0);
         }

         public bool Glow
         {
            get { return mGlowImage.Visibility == Visibility.Visible; }
            set 
            {
               if (value) 
               { 
                  mGlowImage.Visibility = Visibility.Visible; 
                  Background= FBrush.DlgBgrd;
                  BorderBrush= FBrush.DlgBorder;
                  // The active head is shifted down by 4 units.
                  RenderTransform = new TranslateTransform(0, 4);
               }
               else 
               { 
                  mGlowImage.Visibility = Visibility.Hidden;
                  Background= FBrush.NearWhite;
                  BorderBrush=null;
                  RenderTransform=null;
               }
            }
         }
      }
      
      /// <summary>
      /// Heads are added in ETab order. Clicking a head switches to its tab if it is not already
      /// current, and the click is marked handled.
      /// </summary>
      private void BuildTabStack()
      {
         cTabStack.Children.Add(new TabHeadControl(ETab.Info, "pencil", "XL2607".XL(), "XL6031".XL()));
         cTabStack.Children.Add(new TabHeadControl(ETab.Sheets, "sheet", "XL2606".XL(), "XL6030".XL()));
         cTabStack.Children.Add(new TabHeadControl(ETab.Parts, "2dpart", "XL2605".XL(), "XL6029".XL()));
         cTabStack.Children.Add(new TabHeadControl(ETab.Patterns, "layout", "XL2608".XL(), "XL6032".XL()));
         cTabStack.Children.Add(new TabHeadControl(ETab.Summary, "viewdetails", "XL2609".XL(), "XL6033".XL()));
         foreach (TabHeadControl ci in cTabStack.Children.OfType<TabHeadControl>())
         {
            ci.MouseDown += (a, b) =>
            {
               if (CurrentTab != ci.Tab) { CurrentTab= ci.Tab; }
               b.Handled= true;
            };
         }
      }

      /// <summary>
      /// Unhooks the pattern change handler so patterns created during nesting do not insert list
      /// items one at a time. Outside-click collapse is disabled while the modal progress window
      /// runs. Afterwards, even if nesting throws, the list is rebuilt when visible, the first new
      /// pattern is selected and scrolled into view, and the handler and collapse are restored.
      /// </summary>
      void DoNesting()
      {
         mJob.Patterns.Changed -= OnPatternsAddRemove;
         mCollapseWdg.IsDisabled = true;
         int prevCount = mJob.Patterns.Count;
         try
         {
            NestingProgressWin win = new NestingProgressWin(mJob) { Owner = Owner };
            win.ShowDialog();
            // Parts nested below their minimum quantity produce a red message.
            int unfullfilled = mJob.Parts.Count(a => a.Quantity.Nested < a.Quantity.Min);
            if (unfullfilled > 0) { FX.Out(EOut.Red, 6143); }
         }
         finally
         {
            if (CurrentTab == ETab.Patterns) { InitPatternsTab(true); }
            // prevCount is both the old count and the index of the first new pattern.
            if (mJob.Patterns.Count > prevCount && prevCount < cPatternsList.Items.Count)
            {
               cPatternsList.SelectedIndex = prevCount; 
               (cPatternsList.Items[prevCount] as ListBoxItem).BringIntoView();
            }
            mCollapseWdg.IsDisabled = false;
            mJob.Patterns.Changed += OnPatternsAddRemove;
         }
      }
      
      /// <summary>
      /// Same guard pattern as DoNesting, but no new pattern is selected afterwards.
      /// </summary>
      void DoQuestNesting()
      {
         mJob.Patterns.Changed -= OnPatternsAddRemove;
         mCollapseWdg.IsDisabled = true;
         try
         {
            QuestNestingWin win = new QuestNestingWin(mJob) { Owner = Owner };
            win.ShowDialog();
            int unfullfilled = mJob.Parts.Count(a => a.Quantity.Nested < a.Quantity.Min);
            if (unfullfilled > 0) { FX.Out(EOut.Red, 6143); }
         }
         finally
         {
            if (CurrentTab == ETab.Patterns) { InitPatternsTab(true); }
            mCollapseWdg.IsDisabled = false;
            mJob.Patterns.Changed += OnPatternsAddRemove;
         }
      }
      
      int GetCurrentLayIndex()
      {
         // Index in Job.Patterns of the layout currently shown in the editor.
         return mJob.Patterns.IndexOf(a => a.Layout == mEditor.CurrentLayout);
      }

      /// <summary>
      /// Parses one part per line. A first line that fails to parse is dropped, so a header row is
      /// tolerated, and lines with fewer than two fields come back null and are skipped. If any
      /// kept line has an error, only the first is reported, with its column and line counted from
      /// 1, and nothing is imported. Otherwise parts are added with duplicate checks, and the
      /// callback copies line i's values onto the part, because paths and nps share positions.
      /// </summary>
      void ImportCSV(string filePath)
      {
         var csvStrs = BA.ReadAllLines(filePath);
         var nps = new List<CSVLine>();
         for (int lineNo = 0; lineNo < csvStrs.Length; lineNo++)
         {
            var str = csvStrs[lineNo];
            // The column header line can be garbage. tolerate that
            var csvLine = CSVLine.ParseCSVLine(str, lineNo);
            if (csvLine==null) { continue; }
            if (lineNo==0 && csvLine.ErrorColumn >= 0) { continue; }
            //continue on any line(invalid or empty) where both min and max copies are 0
            if (csvLine.Min == 0 && csvLine.Max == 0) { continue; }
            nps.Add(csvLine);
         }
         var firstErrorLine = nps.FirstOrDefault(a => a.ErrorColumn >= 0);
         if (firstErrorLine != null)
         {
            MsgBox.Display(MsgBox.EStyle.OK, "XL6247".XL(), "XL6248".XLFormat(firstErrorLine.ErrorColumn + 1, firstErrorLine.LineNo + 1), this);
         }
         else
         {
            var paths = new List<string>();
            foreach (var np in nps)
            {
               // A relative path resolves against the CSV's folder, so 'parts/a.dxf' in
               // 'jobs/list.csv' becomes 'jobs/parts/a.dxf' made absolute.
               var path = System.IO.Path.IsPathFullyQualified(np.FilePath) ? np.FilePath : System.IO.Path.GetFullPath(System.IO.Path.Join(System.IO.Path.GetDirectoryName(filePath), np.FilePath));
               paths.Add(path);
            }
            AddParts(paths, true, (i,np) =>
            {
               var csvLine = nps[i];
               np.Quantity.Min = csvLine.Min;
               np.Quantity.Max = csvLine.Max;
               np.Priority = csvLine.Priority;
               np.Rotate = csvLine.Rotation;
               np.Grain = csvLine.Grain;
               np.Group = csvLine.Group;
               np.Commonline = csvLine.Commonline;
               np.CSVPath = filePath;
               np.OrderName = csvLine.OrderName;
               np.PartGap = csvLine.PartGap;
            });
         }
      }

      /// <summary>
      /// The first call builds the list, preselects the editor's layout, and hooks the selection
      /// and pattern-change handlers exactly once, then returns. Later calls rebuild only when
      /// dirty or forced, restoring the previous selection index if it is still in range. The
      /// editor's layout then follows the selection.
      /// </summary>
      void InitPatternsTab(bool forceRedo = false)
      {
         if (!mPatternInitDone)
         {
            cPatternsList.Items.Clear();
            for (int i = 0; i < mJob.Patterns.Count; i++)
            {
               var item = CreatePatternItem(mJob.Patterns[i], i + 1);
               if (mEditor.CurrentLayout == mJob.Patterns[i].Layout) { item.IsSelected = true; }
               cPatternsList.Items.Add(item);
            }
            cPatternsList.SelectionChanged += OnPatternSelectionChanged;
            mJob.Patterns.Changed += OnPatternsAddRemove;
            mPatternInitDone = true;
            return;
         }
         if (mPatternsDirty || forceRedo)
         {
            int selIndex = cPatternsList.SelectedIndex;
            cPatternsList.Items.Clear();
            for (int i = 0; i < mJob.Patterns.Count; i++)
            {
               cPatternsList.Items.Add(CreatePatternItem(mJob.Patterns[i], i + 1));
            }
            if (selIndex.Between(0, mJob.Patterns.Count - 1)) { cPatternsList.SelectedIndex = selIndex; }
            mPatternsDirty = false;
         }
         if (cPatternsList.SelectedIndex >= 0) { mEditor.CurrentLayout = mJob.Patterns[cPatternsList.SelectedIndex].Layout; }
      }

      /// <summary>
      /// Selects the pattern's list item, but only when the list has an item at that index.
      /// </summary>
      void SelectPattern(NestPattern pattern)
      {
         for (int i = 0; i < mJob.Patterns.Count; i++)
         {
            if (mJob.Patterns[i] == pattern && i < cPatternsList.Items.Count)
            {
               cPatternsList.SelectedIndex = i;
               return;
            }
         }
      }

      /// <summary>
      /// Matches table rows by their underlying Part and selects the first match.
      /// </summary>
      void SelectPart(Part part)
      {
         for (int i = 0; i < mPartsTable.Parts.Length; i++)
         {
            if (mPartsTable.Parts[i].Part == part)
            {
               mPartsTable.Row = i;
               return;
            }
         }
      }

      /// <summary>
      /// Same matching as SelectPart, but makes the row the table's primary selection.
      /// </summary>
      void MakePrimaryPart(Part part)
      {
         for (int i = 0; i < mPartsTable.Parts.Length; i++)
         {
            if (mPartsTable.Parts[i].Part == part)
            {
               mPartsTable.MakePrimarySelection(i);
               return;
            }
         }
      }

      /// <summary>
      /// Builds a list item tagged with its pattern. It holds a heading, the thumbnail, the sheet
      /// size with copies, and the part count with utilisation computed as (1 - Waste) × 100 to two
      /// decimals; for example, Waste 0.25 shows 75. Clicking the copies text swaps it for a
      /// TextBox, and UpdateCopies swaps it back on Enter, Tab or loss of focus.
      /// </summary>
      ListBoxItem CreatePatternItem(NestPattern pattern, int seq)
      {
         var item = new ListBoxItem() { Padding = new Thickness(4), Tag = pattern };
         var stack = new StackPanel() { Orientation = Orientation.Vertical, Margin = Geo.Thk(4) };
         var heading = new TextBlock() { Text = GetPatternHeading(pattern, seq), TextAlignment = TextAlignment.Center }.SetFont(Theme.EFont.Large);
         var thumbnail = pattern.Thumbnail.ToImage(0, 0);
         var qtyPanel = new DockPanel() { Tag = pattern };
         qtyPanel.Add(new TextBlock() { Text = (pattern.Sheet.Size * UI.UnitScale).ToS(UI.UnitPrecision), HorizontalAlignment = HorizontalAlignment.Left });
         int copies = pattern.Qty;
         qtyPanel.Add(new TextBlock() { Text = copies == 1 ? "XL2610".XLFormat(copies) : "XL2589".XLFormat(copies), HorizontalAlignment = HorizontalAlignment.Right });
         qtyPanel.MouseDown += (a, b) =>
         {
            // Only the second child, the copies text, is editable.
            if (b.OriginalSource is TextBlock tb && qtyPanel.Children.IndexOf(tb) == 1)
            {
               qtyPanel.Children.RemoveAt(1);
               var box = new TextBox() { Text = pattern.Qty.ToString(), BorderThickness = Geo.Thk(0), HorizontalAlignment = HorizontalAlignment.Right, Margin = Geo.Thk(0, 2, 2, 0), Width = 40 };
               qtyPanel.Children.Add(box);
               box.SetValue(BA.NeedsEnterProperty, true);
               box.KeyDown += OnCopiesKeydown;
               box.LostFocus += OnCopiesLostFocus;
               box.SelectAll();
               // Set while the box is open and cleared again in UpdateCopies.
               UI.IsSomeMenuOpen = true;
               BA.Post(() => { box.Focus(); });
            }
         };
         var infoPanel = new DockPanel();
         infoPanel.Add(new TextBlock() { Text = "XL2590".XLFormat(pattern.PartsOnSheet), HorizontalAlignment = HorizontalAlignment.Left });
         infoPanel.Add(new TextBlock() { Text = "XL2591".XLFormat(((1 - pattern.Waste) * 100).ToS(2)), HorizontalAlignment = HorizontalAlignment.Right });
         stack.Add(heading).Add(thumbnail).Add(qtyPanel).Add(infoPanel);
         item.Content = stack;
         return item;
      }

      /// <summary>
      /// Steps to the adjacent layout when a layout is shown, otherwise to the adjacent part in
      /// table order. A step past either end does nothing.
      /// </summary>
      void MoveToNextItem(bool prevInstead)
      {
         if (cNavPanel.Visibility != Visibility.Visible) { return; }
         if (mEditor.CurrentLayout != null)
         {
            int index = GetCurrentLayIndex() + (prevInstead ? -1 : 1);
            if (index >= 0 && index < mJob.Patterns.Count)
            {
               InitPatternsTab(false);
               cPatternsList.SelectedIndex = index;
               RefreshNavigationPanel();
            }
         }
         else if (mEditor.CurrentPart != null)
         {
            int index = mPartsTable.Parts.IndexOf(mEditor.CurrentPart) + (prevInstead ? -1 : 1);
            if (index >= 0 && index < mJob.Parts.Count)
            {
               mPartsTable.Row = index;
               RefreshNavigationPanel();
            }
         }
      }

      /// <summary>
      /// The panel is shown only while the bar is collapsed. Until cTabStack has a width, the
      /// method reposts itself. Layouts or parts need at least two items; the panel is then placed
      /// at 3.5/5 or 2.5/5 of the stack width minus 24, and the arrow with no neighbour is greyed.
      /// Example: a 500-wide stack puts the layout panel at 326 and the part panel at 226.
      /// </summary>
      void RefreshNavigationPanel()
      {
         if (CurrentTab != ETab.None) { cNavPanel.Visibility = Visibility.Collapsed; return; }
         if (double.IsNaN(cTabStack.ActualWidth) || cTabStack.ActualWidth == 0)
         {
            BA.Post(RefreshNavigationPanel);
            return;
         }
         if (mEditor.CurrentLayout != null)
         {
            if (mJob.Patterns.Count < 2) { cNavPanel.Visibility = Visibility.Collapsed; return; }
            cNavPanel.Visibility = Visibility.Visible;
            cNavPanel.Margin = Geo.Thk(cTabStack.ActualWidth * 3.5 / 5 - 24, 2, 2, 2);
            cPrevItem.ToolTip = Markdown.Render("XL6306".XL(), double.NaN, Theme.EFont.Small);
            cNextItem.ToolTip = Markdown.Render("XL6307".XL(), double.NaN, Theme.EFont.Small);
            int index = GetCurrentLayIndex();
            cPrevItem.Foreground = index <= 0 ? Brushes.DarkGray : Brushes.Black;
            cNextItem.Foreground = index >= mJob.Patterns.Count - 1 ? Brushes.DarkGray : Brushes.Black;
            return;
         }
         if (mEditor.CurrentPart != null)
         {
            if (mJob.Parts.Count < 2) { cNavPanel.Visibility = Visibility.Collapsed; return; }
            cNavPanel.Visibility = Visibility.Visible;
            cNavPanel.Margin = Geo.Thk(cTabStack.ActualWidth * 2.5 / 5 - 24, 2, 2, 2);
            cPrevItem.ToolTip = Markdown.Render("XL6308".XL(), double.NaN, Theme.EFont.Small);
            cNextItem.ToolTip = Markdown.Render("XL6309".XL(), double.NaN, Theme.EFont.Small);
            int index = mPartsTable.Parts.IndexOf(mEditor.CurrentPart);
            cPrevItem.Foreground = index <= 0 ? Brushes.DarkGray : Brushes.Black;
            cNextItem.Foreground = index >= mJob.Parts.Count - 1 ? Brushes.DarkGray : Brushes.Black;
            return;
         }
         cNavPanel.Visibility = Visibility.Collapsed;
      }

      /// <summary>
      /// The parent must be the copies DockPanel whose Tag is the pattern. Text that does not parse
      /// as an int keeps the old quantity. The TextBox is then replaced with a fresh label.
      /// </summary>
      void UpdateCopies(TextBox tBox)
      {
         if (tBox.Parent is DockPanel panel)
         {
            var pattern = panel.Tag as NestPattern;
            if (int.TryParse(tBox.Text, out int qty)) { pattern.Qty = qty; }
            panel.Children.RemoveAt(1);
            int copies = pattern.Qty;
            panel.Add(new TextBlock() { Text = copies == 1 ? "XL2610".XLFormat(copies) : "XL2589".XLFormat(copies), HorizontalAlignment = HorizontalAlignment.Right });
            UI.IsSomeMenuOpen = false;
         }
      }

      /// <summary>
      /// Rebuilds Parts, selects the last row and scrolls it into view.
      /// </summary>
      void UpdatePartsTable()
      {
         mPartsTable.UpdateParts();
         mPartsTable.Refresh(mJob.Parts.Count - 1);
         mPartsTable.BringSelectionIntoView();
      }

      private void OnCopiesLostFocus(object sender, RoutedEventArgs e)
      {
         UpdateCopies(sender as TextBox);
         e.Handled = true;
      }

      private void OnCopiesKeydown(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Enter || e.Key == Key.Tab)
         {
            UpdateCopies(sender as TextBox);
            e.Handled = true;
         }
      }

      string GetPatternHeading(NestPattern pattern, int seq)
      {
         // Gives '3' for group 0, otherwise '3 - 2'.
         return pattern.Group == 0 ? $"{seq}" : $"{seq} - {pattern.Group}";
      }

      void RefreshLaserPages()
      {
         cLaserPage.SelectionChanged -= LaserPageSelectionChanged;
         SetLaserPageCombo();
         cLaserPage.SelectionChanged += LaserPageSelectionChanged;
      }

      /// <summary>
      /// Assumes items and patterns line up by index and that each item's first StackPanel child is
      /// its heading.
      /// </summary>
      void RefreshPatternHeadings()
      {
         for (int i = 0; i < cPatternsList.Items.Count; i++)
         {
            var item = cPatternsList.Items[i] as ListBoxItem;
            ((item.Content as StackPanel).Children[0] as TextBlock).Text = GetPatternHeading(mJob.Patterns[i], i + 1);
         }
      }

      /// <summary>
      /// Rebuilds the summary from scratch; with no patterns both stacks stay empty. Sheet totals
      /// sum pattern quantities and are listed by sheet size in a ruled grid. It also shows the
      /// last pattern's length utilisation and, for each part, its nested count against its
      /// quantity text, in red when out of range.
      /// </summary>
      void BuildSummary()
      {
         cSummarySheetsStack.Children.Clear();
         cSummaryNestedPartsStack.Children.Clear();
         if (mJob.Patterns.Count == 0) { return; }
         var textMargin = Geo.Thk(0, 2, 4, 2);
         Rectangle HLine() => new Rectangle() { Height = 1, Fill = Brushes.Black, HorizontalAlignment = HorizontalAlignment.Stretch };
         Rectangle VLine() => new Rectangle() { Width = 1, Fill = Brushes.Black, VerticalAlignment = VerticalAlignment.Stretch };
         TextBlock Header(string text) => new TextBlock() { Text = text, MinWidth = 120, Margin = Geo.Thk(4), HorizontalAlignment = HorizontalAlignment.Left, FontWeight = FontWeights.SemiBold }.SetFont(Theme.EFont.Base);

         int totalSheets = mJob.Patterns.Sum(a => a.Qty);
         cSummarySheetsStack.Add(new TextBlock() { Text = "XL2594".XLFormat(totalSheets), HorizontalAlignment = HorizontalAlignment.Left, Margin = textMargin }.SetFont(Theme.EFont.Large));
         var sheetGrid = new Grid() { HorizontalAlignment = HorizontalAlignment.Left, Background = FBrush.CtrlBgrd, Margin = Geo.Thk(0, 0, 0, 4) };
         cSummarySheetsStack.Add(sheetGrid);
         // Rows 0 to 2 hold the top rule, the headers and a rule. Columns 0 to 4 alternate between
         // vertical lines and text.
         for (int i = 0; i < 3; i++) { sheetGrid.AddRow(double.NaN, GridUnitType.Pixel); }
         for (int i = 0; i < 5; i++) { sheetGrid.AddColumn(double.NaN, GridUnitType.Pixel); }
         var line = HLine();
         sheetGrid.Add(line, 0, 0);
         Grid.SetColumnSpan(line, 5);
         var leftLine = VLine();
         sheetGrid.Add(leftLine, 1, 0);
         sheetGrid.Add(Header("XL2597".XL()), 1, 1);
         sheetGrid.Add(VLine(), 1, 2);
         sheetGrid.Add(Header("XL2598".XL()), 1, 3);
         var rightLine = VLine();
         sheetGrid.Add(rightLine, 1, 4);
         line = HLine();
         sheetGrid.Add(line, 2, 0);
         Grid.SetColumnSpan(line, 5);
         foreach (var sizeGroup in mJob.Patterns.GroupBy(p => p.Layout.SheetSize))
         {
            sheetGrid.AddRow(double.NaN, GridUnitType.Pixel);
            int row = sheetGrid.RowDefinitions.Count - 1;
            sheetGrid.Add(new TextBlock() { Text = (sizeGroup.Key * UI.UnitScale).ToS(UI.UnitPrecision), Margin = Geo.Thk(4), HorizontalAlignment = HorizontalAlignment.Left }.SetFont(Theme.EFont.Base), row, 1);
            sheetGrid.Add(new TextBlock() { Text = "XL2599".XLFormat(sizeGroup.Sum(sp => sp.Qty)), Margin = Geo.Thk(4), HorizontalAlignment = HorizontalAlignment.Left }.SetFont(Theme.EFont.Base), row, 3);
         }
         sheetGrid.AddRow(double.NaN, GridUnitType.Pixel);
         int rowCount = sheetGrid.RowDefinitions.Count;
         line = HLine();
         sheetGrid.Add(line, rowCount - 1, 0);
         Grid.SetColumnSpan(line, 5);
         // The side lines get their row span only after all rows exist, so they reach the bottom
         // rule.
         Grid.SetRowSpan(leftLine, rowCount);
         Grid.SetRowSpan(rightLine, rowCount);
         // Rounded to two places and then shown as a whole percent; for example, 0.8349 becomes
         // 0.83 and shows as 83 percent.
         cSummarySheetsStack.Add(new TextBlock() { Text = "XL2596".XLFormat(mJob.Patterns.Last().LengthUtilization.Round(2).ToString("P0")), Margin = textMargin }.SetFont(Theme.EFont.Base));

         // Sums parts per sheet times copies; for example, 12 × 3 + 5 × 1 gives 41.
         int nestedCount = mJob.Patterns.Sum(a => a.PartsOnSheet * a.Qty);
         cSummaryNestedPartsStack.Add(new TextBlock() { Text = "XL2600".XLFormat(nestedCount), HorizontalAlignment = HorizontalAlignment.Left, Margin = textMargin }.SetFont(Theme.EFont.Large), Dock.Top);
         var border = new Border() { BorderBrush = Brushes.Black, BorderThickness = Geo.Thk(1), SnapsToDevicePixels = true, Background = FBrush.CtrlBgrd };
         cSummaryNestedPartsStack.Add(border);
         var scroller = new ScrollViewer() { HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalAlignment = VerticalAlignment.Stretch };
         border.Child = scroller;
         var partsGrid = new Grid() { HorizontalAlignment = HorizontalAlignment.Left };
         scroller.Content = partsGrid;
         for (int i = 0; i < 2; i++) { partsGrid.AddRow(double.NaN, GridUnitType.Pixel); }
         for (int i = 0; i < 3; i++) { partsGrid.AddColumn(double.NaN, GridUnitType.Pixel); }
         partsGrid.Add(Header("XL2601".XL()), 0, 0);
         partsGrid.Add(VLine(), 0, 1);
         partsGrid.Add(Header("XL2602".XL()), 0, 2);
         line = HLine();
         partsGrid.Add(line, 1, 0);
         Grid.SetColumnSpan(line, 3);
         foreach (var part in mJob.Parts)
         {
            partsGrid.AddRow(double.NaN, GridUnitType.Pixel);
            int row = partsGrid.RowDefinitions.Count - 1;
            var qty = part.Quantity;
            partsGrid.Add(new TextBlock() { Text = part.Name, HorizontalAlignment = HorizontalAlignment.Left, Margin = Geo.Thk(4, 2, 4, 2), MaxWidth = 180, TextTrimming = TextTrimming.CharacterEllipsis }.SetFont(Theme.EFont.Base), row, 0);
            partsGrid.Add(new TextBlock() { Text = "XL2603".XLFormat(qty.Nested, part.PartQtyDisplayTxt), HorizontalAlignment = HorizontalAlignment.Left, Margin = Geo.Thk(4, 2, 4, 2), Foreground = qty.NestedCountOutOfRange ? Brushes.Red : Brushes.Black }.SetFont(Theme.EFont.Base), row, 2);
         }
      }

      void SetToolTips()
      {
         cAddPartBtn.ToolTip = "XL2584".XL();
         cPartRemoveBtn.ToolTip = "XL2585".XL();
         cAddSheet.ToolTip = "XL2586".XL();
         cDelSheet.ToolTip = "XL2587".XL();
         cAddLayout.ToolTip = "XL2588".XL();
         cRemovePattern.ToolTip = "XL6038".XL();
         cImportCSV.ToolTip = "XL6241".XL();
         cSavePart.ToolTip = "XL6242".XL();
         cRecomputeTooling.ToolTip = "XL6243".XL();
         cSaveLays.ToolTip = "XL6244".XL();
         cNCOutput.ToolTip = "XL6246".XL();
         cImportSheet.ToolTip = "XL6387".XL();
         cAddNestedLytBtn.ToolTip = "XL9040".XL();
         cAddAssembly.ToolTip = "XL9042".XL();
      }

      void SetUIStrings()
      {
         UI.TranslateCtrls(this, "JobDialog");
      }

      void UpdateTrumpfJobNo()
      {
         // The job number field is visible only when the machine's NC extension matches "LST".
         cJobNo.Visibility = mJob.Config.Machine.NCExtension.EqualsIC("LST") ? Visibility.Visible : Visibility.Collapsed;
      }

      /// <summary>
      /// Outside-click collapse is disabled while the file dialog is open and restored in finally,
      /// even if the import throws.
      /// </summary>
      private void OnAddAssembly(object sender, RoutedEventArgs e)
      {
         var dlg = new FileDialog(FileDialog.Mode.Open, FileDialog.EPath.PartImport)
         {
            Filters = ["3D files|*.sat;*.sab;*.iam;*.ipt;*.dlv;*.exp;*.model;*.session;*.CATDrawing;*.CATPart;*.CATProduct;*.CATShape;*.CGM;*.3dxml;*.arc;*.mf1;*.unv;*.pkg;*.igs;*.iges;*.ifc;*.ifczip;*.3d;*.x_t;*.x_b;*.xmt;*.xmt_txt;*.jt;*.prc;*.asm;*.neu;*.prt;*.prt.*;*.xas;*.xpr;*.rdm;*.asm;*.asm.*;*.par;*.pwd;*.psm;*.sldasm;*.sldprt;*.stp;*.step;*.stp.z;*.u3d;*.vda;*.vrml;*.wrl;*.fx;*.fxprf;*.fxdiag"],
            MultiSelect = true,
            RenderThumbnail = OpenFileThumbnails.Render
         };
         try
         {
            mCollapseWdg.IsDisabled = true;
            if (dlg.Run(this)) { AddAssemPartsToJob(dlg.FileNames); }
         }
         finally { mCollapseWdg.IsDisabled = false; }
         e.Handled = true;
      }

      private void OnAddPart(object sender, RoutedEventArgs e)
      {
         var dlg = new FileDialog(FileDialog.Mode.Open, FileDialog.EPath.PartImport)
         {
            Filters = ["All files|*.sat;*.sab;*.iam;*.ipt;*.dlv;*.exp;*.model;*.session;*.CATDrawing;*.CATPart;*.CATProduct;*.CATShape;*.CGM;*.3dxml;*.dxf;*.fx;*.fxdiag;*.arc;*.mf1;*.unv;*.pkg;*.igs;*.iges;*.ifc;*.ifczip;*.3d;*.x_t;*.x_b;*.xmt;*.xmt_txt;*.jt;*.prc;*.asm;*.neu;*.prt;*.prt.*;*.xas;*.xpr;*.rdm;*.asm;*.asm.*;*.par;*.pwd;*.psm;*.sldasm;*.sldprt;*.stp;*.step;*.stp.z;*.geo;*.geox;*.u3d;*.vda;*.vrml;*.wrl;*.fxprf;",
                       "All 2D files|*.dxf;*.geo;*.geox;*.fx;",
                       "All 3D files|*.sat;*.sab;*.iam;*.ipt;*.dlv;*.exp;*.model;*.session;*.CATDrawing;*.CATPart;*.CATProduct;*.CATShape;*.CGM;*.3dxml;*.arc;*.mf1;*.unv;*.pkg;*.igs;*.iges;*.ifc;*.ifczip;*.3d;*.x_t;*.x_b;*.xmt;*.xmt_txt;*.jt;*.prc;*.asm;*.neu;*.prt;*.prt.*;*.xas;*.xpr;*.rdm;*.asm;*.asm.*;*.par;*.pwd;*.psm;*.sldasm;*.sldprt;*.stp;*.step;*.stp.z;*.u3d;*.vda;*.vrml;*.wrl;*.fx;*.fxprf;*.fxdiag"],
            MultiSelect = true,
            RenderThumbnail = OpenFileThumbnails.Render
         };
         try
         {
            mCollapseWdg.IsDisabled = true;
            if (dlg.Run(this)) { AddParts(dlg.FileNames, true, null); }
         }
         finally { mCollapseWdg.IsDisabled = false; }
         e.Handled = true;
      }

      private void OnAddNestedLayout(object sender, RoutedEventArgs e)
      {
         var dlg = new FileDialog(FileDialog.Mode.Open, FileDialog.EPath.PartImport)
         {
            Filters = ["DXF files|*.dxf"],
            MultiSelect = true,
            RenderThumbnail = OpenFileThumbnails.Render
         };
         try
         {
            mCollapseWdg.IsDisabled = true;
            if (dlg.Run(this)) { AddNestedLytToJob(dlg.FileNames); }
         }
         finally { mCollapseWdg.IsDisabled = false; }
         e.Handled = true;
      }

      /// <summary>
      /// If a pattern uses any selected part, the user chooses an action. Choice 0 deletes those
      /// patterns, choice 1 strips the parts from every pattern and marks patterns dirty, and any
      /// other choice cancels. The table then deletes the selected rows. When no parts remain, the
      /// selection handler runs to clear the preview.
      /// </summary>
      private void OnRemovePart(object sender, RoutedEventArgs e)
      {
         if (!mPartsTable.Row.Between(0, mJob.Parts.Count - 1)) { return; }
         // e is null when this is called from OnKeyDown.
         if (e != null) { e.Handled = true; }
         var parts = mPartsTable.SelectedRows.Select(a => mPartsTable.Parts[a]).ToHashSet();
         if (mJob.Patterns.Any(ptrn => ptrn.Elements.Any(a => parts.Contains(a.Part))))
         {
            mCollapseWdg.IsDisabled = true;
            int choice = Hub.BigChooser("XL6034".XL(), "XL6035".XL(), 6.Generate().Select(a => MiscExtensions.XL(a + 6230)).ToList(), 2, false, null);
            mCollapseWdg.IsDisabled = false;
            if (choice == 0)
            {
               for (int i = mJob.Patterns.Count - 1; i >= 0; i--)
               {
                  if (mJob.Patterns[i].Elements.Any(a => parts.Contains(a.Part))) { mJob.Patterns.RemoveAt(i); }
               }
            }
            else if (choice == 1)
            {
               mJob.Patterns.ForEach(a => a.RemoveParts(parts));
               mPatternsDirty = true;
               mEditor.ClearAllLayoutUndostacks();
            }
            else { return; }
         }
         mPartsTable.DeleteSelectedPart();
         if (mJob.Parts.Count == 0) { OnPartSelectionChanged(); }
      }

      private void OnImportCSV(object sender, RoutedEventArgs e)
      {
         try
         {
            mCollapseWdg.IsDisabled = true;
            if (FX.GetOpenFilename(this, FileDialog.EPath.CSV, out string filePath, null)) { ImportCSV(filePath); }
         }
         finally { mCollapseWdg.IsDisabled = false; }
         e.Handled = true;
      }

      private void OnAddSheet(object sender, RoutedEventArgs e)
      {
         mSheetsTable.AddNewSheet(false);
         e.Handled = true;
      }

      /// <summary>
      /// Each chosen file is loaded without tooling, and a file with a drawing gets a new sheet at
      /// the top. If its contours import, the sheet's quantity becomes 1. Otherwise a red message
      /// is shown and DeleteSelectedSheet is called, acting on the table's current Row.
      /// </summary>
      private void OnImportSheet(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
         string[] files = null;
         try
         {
            mCollapseWdg.IsDisabled = true;
            if (!FX.GetOpenFilenames(null, FileDialog.EPath.Sheets, out files, OpenFileThumbnails.Render)) { return; }
         }
         finally { mCollapseWdg.IsDisabled = false; }
         bool imported = false;
         foreach (var file in files)
         {
            Part part = FX.LoadPart(file, Part.EFXLoadFlags.NoTooling, null);
            if (part.Dwg != null)
            {
               NestSheet sheet = mSheetsTable.AddNewSheet(true);
               if (sheet.ImportSheetContours(part.Dwg))
               {
                  imported = true;
                  sheet.Qty = 1;
               }
               else
               {
                  FX.Out(EOut.Red, 6386);
                  mSheetsTable.DeleteSelectedSheet();
               }
            }
         }
         if (imported) { mSheetsTable.Refresh(0); }
      }

      private void OnMovePatternUp(object sender, RoutedEventArgs e) { OnMovePatterns(false); }
      private void OnMovePatternDown(object sender, RoutedEventArgs e) { OnMovePatterns(true); }

      /// <summary>
      /// Collects the selected items with their indexes and removes them from Job.Patterns last to
      /// first, so earlier indexes stay valid. They are then reinserted as a block at insertAt in
      /// their original order and reselected; the list items follow through OnPatternsAddRemove.
      /// Example: 5 patterns with 1 and 2 moving down gives insertAt = min(3, 2) = 2 and the order
      /// 0, 3, 1, 2, 4.
      /// </summary>
      void OnMovePatterns(bool down)
      {
         if (cPatternsList.SelectedItem == null) { return; }
         var selected = new List<(NestPattern Pattern, int Index)>();
         int index = 0;
         foreach (ListBoxItem item in cPatternsList.Items.Cast<ListBoxItem>())
         {
            if (item.IsSelected) { selected.Add((item.Tag as NestPattern, index)); }
            index++;
         }
         if (selected.Count > 0)
         {
            // Moving up inserts one before the first selected item, never below 0. Moving down
            // inserts at the last selected index plus 2 minus the block size, capped so the block
            // ends at the list end.
            int insertAt = down ? Math.Min(cPatternsList.Items.Count - selected.Count, selected[selected.Count - 1].Index + 2 - selected.Count) : Math.Max(0, selected[0].Index - 1);
            for (int i = selected.Count - 1; i >= 0; i--)
            {
               selected[i].Pattern.ForgetLayout();
               mJob.Patterns.RemoveAt(selected[i].Index);
            }
            for (int i = selected.Count - 1; i >= 0; i--) { mJob.Patterns.Insert(insertAt, selected[i].Pattern); }
            for (int i = 0; i < selected.Count; i++)
            {
               var item = cPatternsList.Items[insertAt + i] as ListBoxItem;
               item.IsSelected = true;
               item.BringIntoView();
            }
            cPatternsList.Focus();
         }
      }

      private void OnRemoveSheet(object sender, RoutedEventArgs e)
      {
         if (mSheetsTable.Row < 0) { return; }
         e.Handled = true;
         mSheetsTable.DeleteSelectedSheet();
      }

      private void OnAddPattern(object sender, RoutedEventArgs e)
      {
         if (mJob.Sheets.Count == 0) { return; }
         // With more than one sheet the user picks one, and a negative result cancels. A single
         // sheet is used directly.
         int sheetIndex = mJob.Sheets.Count > 1 ? UI.PickOne(mJob.Sheets.Select(a => $"{a.Size.X} x {a.Size.Y}"), -1, true) : 0;
         if (sheetIndex >= 0)
         {
            NestSheet sheet = mJob.Sheets[sheetIndex];
            mJob.Patterns.Add(new NestPattern(mJob, sheet));
            cPatternsList.SelectedIndex = mJob.Patterns.Count - 1;
            cPatternsList.Focus();
            (cPatternsList.Items[mJob.Patterns.Count - 1] as ListBoxItem).BringIntoView();
         }
         e.Handled = true;
      }

      private void OnDoNesting(object sender, RoutedEventArgs e) { DoNesting(); }
      private void OnDoQuestNesting(object sender, RoutedEventArgs e) { DoQuestNesting(); }

      private void OnGenerateNC(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
         // Machines that do not allow NC stop here with an orange message. Otherwise warnings from
         // all layouts are OR-ed together, and if any exist the user must confirm, with Yes as the
         // default. Outputs are generated only when patterns exist.
         if (!mJob.Config.Machine.IsNCAllowed)
         {
            FX.Out(EOut.Orange, 1074);
            return;
         }
         ECutStatus warnings = ECutStatus.None;
         foreach (var pattern in mJob.Patterns)
         {
            var patternWarnings = pattern.Layout.GetWarnings();
            if (patternWarnings != ECutStatus.None) { warnings |= patternWarnings; }
         }
         if (warnings != ECutStatus.None && MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultYes, "XL2671".XL(), "XL2672".XLFormat(warnings.ToS()), null) != MsgBox.EResult.Yes) { return; }
         if (mJob.Patterns.Count > 0)
         {
            using (new Hourglass()) { mJob.GenAllOutputs(); }
         }
      }

      /// <summary>
      /// Removes every selected pattern, then reselects at the previous index clamped to the
      /// remaining range.
      /// </summary>
      private void OnRemovePattern(object sender, RoutedEventArgs e)
      {
         if (cPatternsList.SelectedItems.Count > 0)
         {
            int selIndex = cPatternsList.SelectedIndex;
            foreach (var item in cPatternsList.SelectedItems.OfType<ListBoxItem>().ToList())
            {
               if (item.Tag is NestPattern pattern) { mJob.Patterns.Remove(pattern); }
            }
            if (mJob.Patterns.Count > 0) { cPatternsList.SelectedIndex = selIndex.Clamp(0, mJob.Patterns.Count - 1); }
         }
      }

      private void OnSaveLayouts(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
         if (mJob.Patterns.Count == 0) { return; }
         try
         {
            mCollapseWdg.IsDisabled = true;
            if (FX.GetSaveFilename(null, FileDialog.EPath.Layouts, out string filePath, mJob.Name))
            {
               ESaveFX flags = ESaveFX.None;
               // A file extension containing 'diag' adds the Diagnostic flag.
               if (System.IO.Path.GetExtension(filePath).Contains("diag")) { flags |= ESaveFX.Diagnostic; }
               mJob.SaveAllLayouts(filePath, flags);
               FX.Out(EOut.Green, 6039, mJob.Patterns.Count);
            }
         }
         finally { mCollapseWdg.IsDisabled = false; }
      }

      private void OnExportNestedDXFs(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
         if (mJob.Patterns.Count == 0) { return; }
         try
         {
            mCollapseWdg.IsDisabled = true;
            if (FX.GetSaveFilename(null, FileDialog.EPath.NestedDXF, out string filePath, mJob.Name))
            {
               mJob.ExportNestedDXFs(filePath);
               FX.Out(EOut.Green, 9044, mJob.Patterns.Count);
            }
         }
         finally { mCollapseWdg.IsDisabled = false; }
      }

      /// <summary>
      /// With one selected part, a save dialog opens seeded with the part's folder and name as .fx.
      /// With several, a folder is asked for and each part is saved as its name made filename-safe
      /// with '-', plus .fx, and the successes are counted. Each successful save updates the part's
      /// Filename.
      /// </summary>
      private void OnSavePart(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
         if (mPartsTable.Row < 0 || mPartsTable.Row >= mJob.Parts.Count) { return; }
         try
         {
            mCollapseWdg.IsDisabled = true;
            if (mPartsTable.SelectedRows.Count() == 1)
            {
               var nestPart = mPartsTable.Parts[mPartsTable.Row];
               if (nestPart.Part != null)
               {
                  var dlg = new FileDialog(FileDialog.Mode.Save, FileDialog.EPath.Parts) { Filters = ["Flux Part Files|*.fx", "Flux Part files (Diagnostic)|*.fxdiag"] };
                  if (!nestPart.Filename.IsBlank())
                  {
                     dlg.StartDirectory = System.IO.Path.GetDirectoryName(nestPart.Filename);
                     dlg.FileName = System.IO.Path.GetFileNameWithoutExtension(nestPart.Filename) + ".fx";
                  }
                  if (dlg.Run(this) && nestPart.Part.SaveFX(dlg.FileName, ESaveFX.None)) { nestPart.Filename = dlg.FileName; }
               }
            }
            else
            {
               var dlg = new FileDialog(FileDialog.Mode.Folder, FileDialog.EPath.Parts);
               if (dlg.Run(this))
               {
                  int saved = 0;
                  foreach (int row in mPartsTable.SelectedRows)
                  {
                     var nestPart = mPartsTable.Parts[row];
                     if (nestPart.Part != null)
                     {
                        string filePath = System.IO.Path.Combine(dlg.FileName, nestPart.Name.ToFilename('-') + ".fx");
                        if (nestPart.Part.SaveFX(filePath, ESaveFX.None))
                        {
                           nestPart.Filename = filePath;
                           saved++;
                        }
                     }
                  }
                  FX.Out(EOut.Green, "XL6403".XLFormat(saved, dlg.FileName));
               }
            }
         }
         finally { mCollapseWdg.IsDisabled = false; }
      }

      private void EditMaterial_Click(object sender, RoutedEventArgs e)
      {
         Hub.RunDialog(EDlg.Material, mJob);
         UpdateTrumpfJobNo();
      }

      private void Settings_Click(object sender, RoutedEventArgs e)
      {
         FX.IssueCmd(ECmd.Settings);
      }

      /// <summary>
      /// Dragged files may be linked only while the Parts tab is shown.
      /// </summary>
      private void OnDragOver(object sender, DragEventArgs e)
      {
         e.Effects = DragDropEffects.None;
         if (CurrentTab == ETab.Parts) { e.Effects = DragDropEffects.Link; }
         e.Handled = true;
      }

      private void OnPartsDrop(object sender, DragEventArgs e)
      {
         if (CurrentTab != ETab.Parts) { return; }
         if (e.Data.GetDataPresent(DataFormats.FileDrop))
         {
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files.Length != 0) { AddParts(files, true, null); }
         }
      }

      /// <summary>
      /// Only a Yes answer re-tools every part that has cut tech, forcing the re-tooling and
      /// running it silently. Patterns are then marked dirty and all undo stacks are cleared.
      /// </summary>
      private void OnRecomputeTooling(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
         if (MsgBox.Display(MsgBox.EStyle.YesNoCancel, "XL6249".XL(), "XL6250".XL(), this) == MsgBox.EResult.Yes)
         {
            using (new Hourglass())
            {
               foreach (var nestPart in mJob.Parts)
               {
                  if (nestPart.Part?.CutTech != null) { nestPart.Part.DoCutTooling(EDoFlags.ForceRetool | EDoFlags.Silent); }
               }
            }
            mPatternsDirty = true;
            mEditor.ClearAllUndostacks();
         }
      }

      /// <summary>
      /// Outside-click collapse is disabled while a combo dropdown is open and enabled again when
      /// it closes.
      /// </summary>
      private void OnDropDownOpened(object sender, EventArgs e) { mCollapseWdg.IsDisabled = true; }
      private void OnDropDownClosed(object sender, EventArgs e) { mCollapseWdg.IsDisabled = false; }
      
      /// <summary>
      /// One parsed CSV row: a path and a quantity range, then optional priority, rotation, grain,
      /// group, common-line flag, order name and part gap. Parsing stops at the first bad column,
      /// records it in ErrorColumn (-1 means none), and leaves later fields at their defaults.
      /// </summary>
      class CSVLine
      {
         public readonly int LineNo;
         public string FilePath;
         public int Min = 0;
         public int Max= 0;
         public int Priority = 0;
         public NestPart.ERotationConstraints Rotation = NestPart.ERotationConstraints.Free;
         public EGrain Grain = 0;
         public int Group = 0;
         public bool Commonline = false;
         public string OrderName = null;
         public float PartGap = 0;
         public int ErrorColumn = -1;
         private CSVLine(string[] parts, int lineNo)
         {
            LineNo = lineNo;
            FilePath = parts[0];
            if (FilePath.IsBlank()) { ErrorColumn = 0; return; }
            // The quantity column is required, and a negative min marks it as the error.
            if (!parts[1].TryParseRange(out Min, out Max) || Min < 0) { ErrorColumn = 1; return; }
            if (parts.Length > 2 && !int.TryParse(parts[2].Trim(), out Priority)) { ErrorColumn = 2; return; }
            if (parts.Length > 3 && !TryParseRotation(parts[3], out Rotation)) { ErrorColumn = 3; return; }
            if (parts.Length > 4 && !Enum.TryParse<EGrain>(parts[4], out Grain)) { ErrorColumn = 4; return; }
            if (parts.Length > 5 && !int.TryParse(parts[5], out Group)) { ErrorColumn= 5; return; }
            if (parts.Length > 6)
            {
               if (!int.TryParse(parts[6], out int p)) { ErrorColumn= 6; return; }
               // Any integer above 0 sets common line; '0' or '-1' clears it.
               Commonline= p > 0;
            }
            if (parts.Length > 7 && !parts[7].IsBlank()) { OrderName = parts[7]; }
            if (parts.Length > 8) 
            {
               // The part gap is parsed with the invariant culture, so '1.5' reads the same under
               // any locale.
               if (! float.TryParse(parts[8], NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) { ErrorColumn = 8; return; }
               PartGap = f;
            }
         }
         public static CSVLine ParseCSVLine(string line, int lineNo)
         {
            // Fewer than two fields returns null, which ImportCSV skips.
            var splitted = line.SplitCSV(',');
            return (splitted.Length < 2) ? null : new CSVLine(splitted, lineNo);
         }

         private bool TryParseRotation(string columnText, out NestPart.ERotationConstraints rot)
         {
            // Keywords are trimmed and compared in lower case.
            switch (columnText.Trim().ToLower())
            {
               case "free": rot= NestPart.ERotationConstraints.Free; return true;
               case "d+90": rot= NestPart.ERotationConstraints.A90; return true;
               case "d+180": rot= NestPart.ERotationConstraints.A180; return true;
               case "d0": rot= NestPart.ERotationConstraints.A360; return true;
               case "d90+180": rot= NestPart.ERotationConstraints.A90E180; return true;
               case "d90": rot= NestPart.ERotationConstraints.A90E360; return true;
            }
            rot = NestPart.ERotationConstraints.A180;
            return false;
         }
      }
      
      /// <summary>
      /// Borderless, semi-transparent modal window. Once shown, it runs Job.DoNesting on a worker
      /// thread and closes itself when that returns. Progress reports are marshalled to the UI. The
      /// callback returns Stop, which the button sets, so nesting can be asked to stop.
      /// </summary>
      class NestingProgressWin: Window
      {
         public readonly NestJob Job;
         private readonly TextBlock MessageCtl;
         private readonly ProgressBar Bar;
            
         public NestingProgressWin(NestJob job)
         {
            Job = job;
            WindowStyle= WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel stackPanel = new StackPanel() { Margin = new Thickness(12) };
            stackPanel.Children.Add(MessageCtl = new TextBlock() { Width = 320, TextWrapping = TextWrapping.Wrap, FontSize = Theme.StdFontSize, Foreground = Brushes.White });
            stackPanel.Children.Add(Bar = new ProgressBar() { Width= 320, Margin = new Thickness(0, 4, 0, 0), Height = 8, Minimum= 0, Maximum=1 });
            Button btn = new Button() { MinWidth = 90, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 4, 0, 0), Content = "XL6338".XL() };
            btn.Click += (a,b)=> { Stop = true; };
            stackPanel.Children.Add(btn);
            Border border = new Border() { CornerRadius = new CornerRadius(3), Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0)), Child = stackPanel};            
            Content = border;
         }

         bool Stop = false;
         /// <summary>
         /// Nesting starts only after the content has rendered, so the window is already visible.
         /// </summary>
         protected override async void OnContentRendered(EventArgs e)
         {
            await Task.Run(() =>
            {
               Job.DoNesting(false, UpdateProgress);
            });
            Close();
         }

         private bool UpdateProgress(NestJob.EProgress progress, double f)
         {
            UI.UIExec(() =>
            {
               // Animates the bar towards f over half a second; the bar's range is 0 to 1.
               Bar.BeginAnimation(ProgressBar.ValueProperty, new DoubleAnimation(f, new Duration(TimeSpan.FromSeconds(0.5))));
               MessageCtl.Text = progress.XL();
            });
            return Stop;
         }
      }
      
      /// <summary>
      /// Runs an AutoRewinder on the job's first sheet in the background while an 8-by-8 grid of
      /// cells animates. A 0.2-second timer updates the display. Cells flicker at random while
      /// rewinding; once late-stage computing begins they turn gray and the timer ticks half as
      /// often. Each time SheetUsage drops, a sound plays and the new count appears.
      /// </summary>
      class QuestNestingWin: Window
      {
         public readonly NestJob Job;
         private readonly NestJob.AutoRewinder AutoRewinder;
         private readonly TextBlock PrevSheetCount;
         private readonly TextBlock CurrentSheetCount;
         private readonly TextBlock SheetsStaticText;
         private readonly Button StopButton;
         private readonly UniformGrid ComputingPixelGrid;
         private const int cgridsize = 8;
         private readonly DispatcherTimer mTimer;
         private readonly Random mRand;
         private double mPrevSheetUsage = double.NaN;
         private bool mReachedLateStage = false;

         public QuestNestingWin(NestJob job)
         {
            Job = job;
            AutoRewinder = new NestJob.AutoRewinder(job, job.Sheets.First());
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel stackPanel = new StackPanel() { Margin = new Thickness(12), Orientation = Orientation.Horizontal };
            Grid mainStackCtl = new Grid();
            stackPanel.Children.Add(mainStackCtl);
            ComputingPixelGrid = new UniformGrid() { Columns = 8, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            for (int i = 0, n = 64; i < n; ++i)
            {
               ComputingPixelGrid.Children.Add(new Rectangle() { Width = 10, Height = 5, Fill = Brushes.PaleGreen, Opacity=0.25, Visibility = Visibility.Hidden, Margin = new Thickness(2) });
            }
            mainStackCtl.Children.Add(ComputingPixelGrid);
            StopButton = new Button() { MinWidth = 150, Padding = new Thickness(24,4,24,4), VerticalAlignment= VerticalAlignment.Center, Margin = new Thickness(24, 0, 0, 0), Content = "XL6338".XL() };
            StopButton.Click += StopButton_Click;
            stackPanel.Children.Add(StopButton);
            StackPanel sheetUsageContainer = new StackPanel();
            mainStackCtl.Children.Add(sheetUsageContainer);
            sheetUsageContainer.Children.Add(PrevSheetCount = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, FontSize = Theme.StdFontSize, Foreground = Brushes.LightGray, Visibility = Visibility.Hidden, Text ="88"});
            sheetUsageContainer.Children.Add(CurrentSheetCount = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, FontSize = 32, Foreground = Brushes.White, Visibility = Visibility.Hidden, Text ="88", FontWeight= FontWeights.Bold, Margin=new Thickness(0,12,0, 14) });
            sheetUsageContainer.Children.Add(SheetsStaticText = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, FontSize = Theme.StdFontSize, Foreground=Brushes.LightGray, Text="XL2606".XL(), Visibility=Visibility.Hidden});
            Border border = new Border() { CornerRadius = new CornerRadius(6), Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0)), Child = stackPanel};            
            Content = border;
            mRand = new Random();
            mTimer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = TimeSpan.FromSeconds(0.2) };
            mTimer.Tick += TimerTicked;
         }

         protected override async void OnContentRendered(EventArgs e)
         {
            mTimer.Start();
            await Task.Run(() =>
            {
               AutoRewinder.Start(true);
            });
            // The window closes itself only when no solution was found. Otherwise it stays open so
            // the button can apply the result.
            if (AutoRewinder.BestSolution.IsDefault || AutoRewinder.BestSolution.IsBlank()) { Close(); }
         }

         protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
         {
            // Stops the search, halts and unhooks the timer, and disposes the rewinder on every
            // close.
            AutoRewinder.Stop();
            mTimer.Stop();
            mTimer.Tick -= TimerTicked;
            AutoRewinder.Dispose();
         }

         /// <summary>
         /// Stops the search. If a non-empty best solution exists, it is applied under an hourglass
         /// and the window closes; otherwise the window stays open.
         /// </summary>
         private void StopButton_Click(object sender, RoutedEventArgs e)
         {
            AutoRewinder.Stop();
            if (!AutoRewinder.BestSolution.IsDefault)
            {
               if (AutoRewinder.BestSolution.Length > 0)
               {
                  using (new Hourglass()) { AutoRewinder.ApplyResult(null); }
                  Close();
               }
            }
         }

         private void TimerTicked(object sender, EventArgs e)
         {
            if (AutoRewinder.State == NestJob.AutoRewinder.EState.Rewinding)
            {
               if (!mReachedLateStage)
               {
                  if (AutoRewinder.IsInLateStageComputing)
                  {
                     mReachedLateStage = true;
                     // Doubles the interval, from 0.2 to 0.4 seconds.
                     mTimer.Interval *= 2;
                     foreach (var rect in ComputingPixelGrid.Children.OfType<Rectangle>()) { rect.Fill = System.Windows.Media.Brushes.Gray; rect.Opacity= 1; }
                  }
               }
               for (int i = 0, n = 64; i < n; ++i)
               {
                  ComputingPixelGrid.Children[i].Visibility = (mRand.NextDouble() < 0.5) ? Visibility.Hidden : Visibility.Visible;
               }
            } 
            else if (AutoRewinder.State == NestJob.AutoRewinder.EState.Done)
            {
               ComputingPixelGrid.Visibility = PrevSheetCount.Visibility = Visibility.Hidden;
               mTimer.Stop();
               mTimer.Tick -= TimerTicked;
            }
            // Usage is shown with two decimals. The first solution reveals the count and changes
            // the button caption. A later, lower value moves the old one to the smaller line
            // above; for example, 4.00 then 3.50 shows 4.00 above 3.50.
            if (!AutoRewinder.BestSolution.IsDefault)
            {
               var currentSheetUsage = AutoRewinder.SheetUsage;
               if (double.IsNaN(mPrevSheetUsage) || currentSheetUsage < mPrevSheetUsage)
               {
                  SystemSounds.Exclamation.Play();
                  if (double.IsNaN(mPrevSheetUsage))
                  {
                     CurrentSheetCount.Visibility = SheetsStaticText.Visibility = Visibility.Visible;
                     StopButton.Content = "XL6487".XL();
                  }
                  else
                  {
                     PrevSheetCount.Visibility = Visibility.Visible;
                     PrevSheetCount.Text = mPrevSheetUsage.ToString("F2");
                  }
                  CurrentSheetCount.Text = currentSheetUsage.ToString("F2");
                  mPrevSheetUsage = currentSheetUsage;
               }
            }
         }
      }
   }
}
