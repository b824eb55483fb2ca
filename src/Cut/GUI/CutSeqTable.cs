/*
 * Shows a cut sequence as a scrollable list of fixed-height rows. Users can select rows, reorder
 * them by dragging, step through them with a timer and edit each atom's travel settings. When the
 * technology is a FlatArranger, UpdateList nests the atom rows under frame, part and slice group
 * rows; otherwise it lists them flat. Selection lives in mSelection and changes only through
 * Item.IsSelected, which calls back into the table. UpdateHubSelection mirrors it to the hub, and
 * the SettingVMSelection flag stops OnVMSelectionChanged from reacting to that echo. DynamicStack
 * keeps every row but puts only the ones inside the viewport into the visual tree, between spacer
 * rectangles. A widget hooks 3D-view mouse and key input for waypoint or interactive sequencing,
 * and Detach must run to unhook it and the hub event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Threading;

namespace Flux
{
    /// <summary>
    /// Border that hosts the whole table; Dispose only forwards to Detach, so both tear down the
    /// same hooks.
    /// </summary>
    public class CutSeqTable : Border, IDisposable
    {
        #region fields
        /// <summary>
        /// View model built from the technology; its CurrentAtom is driven by selection changes,
        /// the transport buttons and the timer.
        /// </summary>
        private CutSeqVM mVM;
        /// <summary>
        /// Rows currently selected, in the order they were selected. Only the Item.IsSelected
        /// setter adds or removes entries, through AddToSelection and RemoveFromSelection, so row
        /// highlight and list stay in step.
        /// </summary>
        private List<Item> mSelection = new List<Item>();
        /// <summary>
        /// True only while UpdateHubSelection pushes the selection to the hub; OnVMSelectionChanged
        /// and short clicks return early while it is set.
        /// </summary>
        private bool SettingVMSelection;
        /// <summary>
        /// Drives the automatic stepping through the sequence; TimerTicked is attached to it in
        /// MakeContent.
        /// </summary>
        private DispatcherTimer mTimer = BA.MakeTimer(20, false);
        /// <summary>
        /// Fractional progress carried between timer ticks; only its whole part moves CurrentAtom
        /// forward.
        /// </summary>
        private double mIncrement;
        /// <summary>
        /// Set by UpdateWarningsSummary when the sheet does not fit the machining bound, else null;
        /// every CutAtomItem passes it to Atom.GetWarnings.
        /// </summary>
        internal Func<CutAtom, bool> ContourPosCheckPred;
        #region for sequencing
        private IStepCollection.CutSeqManager mSeq;
        private IStepCollection mTech;
		/// <summary>
		/// Non-null only for FlatArranger technologies; it selects the grouped layout in UpdateList
		/// and decides whether CutAtomItem.Index writes atom labels.
		/// </summary>
		private FlatArranger mFa;
        /// <summary>
        /// Atom rows in sequence order; after UpdateList, position i holds the row for mSeq[i] and
        /// each row's Index equals its position.
        /// </summary>
        private List<CutAtomItem> mAtomItems;
        /// <summary>
        /// Row cache per atom, filled by GetAtomItem, so rows and their built content are reused
        /// across UpdateList rebuilds.
        /// </summary>
        private Dictionary<CutAtom, CutAtomItem> mAtomToItemMap;
        #endregion
        #region for editor
        /// <summary>
        /// Fixed end of a shift range; mShiftSelectionTo is the moving end that shift plus arrow
        /// keys extend.
        /// </summary>
        private Item mSelectionAnchor;
        private Item mShiftSelectionTo;
        /// <summary>
        /// Current 3D-view interaction, replaced through InteractiveSeqOn.
        /// </summary>
        private IWidget mWidget;

        private ScrollViewer mScroll;
        private DynamicStack mDynamicPanel;
        private TextBlock mWarningsCountCtl;
        private TextBlock mTippingCountCtl;
        private TextBlock mTraverseTextCtl;
        private Slider mSpeedSlider;
        #endregion
        #endregion

        #region constants
        /// <summary>
        /// Every row has the same size; GetItemUnder, DynamicStack.BringIntoView and
        /// DynamicStack.Refresh find rows by counting visible rows times ItemHeight, so a row of
        /// another height would misplace hits and scrolling.
        /// </summary>
        public const double ItemWidth = 190;
        public const double ItemHeight = 18;
        #endregion
        #region life
        /// <summary>
        /// Placement IDs are updated before MakeContent, because MakeContent ends in UpdateList,
        /// which builds the part rows that show them. The widget is attached only after the content
        /// exists, and Detach later removes the hub subscription made here.
        /// </summary>
        public CutSeqTable(IStepCollection.CutSeqManager seq)
        {
            mSeq = seq;
            mTech = seq.Tech;
            mFa = mTech as FlatArranger;
            mFa?.UpdatePlacementIDs();
            mVM = new CutSeqVM(mTech);
            mAtomItems = new List<CutAtomItem>(mSeq.Count);
            mAtomToItemMap = new Dictionary<CutAtom, CutAtomItem>(mSeq.Count);
            MakeContent();
            mWidget = new WaypointsWidget(this);
            mWidget.Attach();

            BHub.SelectionChanged += OnVMSelectionChanged;
        }
        /// <summary>
        /// When on, head-travel toggles and waypoint edits are copied to the atoms the manager
        /// reports as identical routing situations, and drags pass it as the repeat flag of
        /// MoveSelectionTo.
        /// </summary>
        public bool InterlockOn { get; set; }
		/// <summary>
		/// Write-only switch. Each assignment detaches the current widget and attaches a new one,
		/// so setting the same value again still replaces the widget and drops any state it held.
		/// </summary>
		public bool InteractiveSeqOn
        {
			set
            {
                mWidget?.Detach();
                mWidget = value ? new InteractiveSeqWidget(this) : new WaypointsWidget(this);
                mWidget.Attach();
            }
        }
		public bool Modified => mSeq.Modified;

		/// <summary>
		/// Unhooks the hub event and the widget and stops the timer, then reports an analytics
		/// action if the sequence was changed.
		/// </summary>
		public void Detach()
        {
            BHub.SelectionChanged -= OnVMSelectionChanged;
            mWidget?.Detach();
            mWidget = null;
            mTimer.Stop();
            if (mSeq.Modified)
                ValdanoAnalytics.UserAction(ValdanoAnalytics.EUserAction.CutSequenceChange, Layout.Current);
        }
        public void Dispose()
        {
            Detach();
        }
        /// <summary>
        /// Assigning the anchor also moves the shift end onto it, so the next shift range starts
        /// fresh from the new anchor.
        /// </summary>
        private Item SelectionAnchor
        {
            get => mSelectionAnchor;
            set => mSelectionAnchor = mShiftSelectionTo = value;
        }
        private Item ShiftSelectedTo
        {
            get => mShiftSelectionTo;
            set => mShiftSelectionTo = value;
        }

        public CutSeqVM VM => mVM;

        private void BringIntoView(Item item)
        {
            mDynamicPanel.BringIntoView(item);
        }
        #endregion
        #region handling
        /// <summary>
        /// Returns true when the key was used. Up and Down move the single selection to the
        /// neighbouring visible row, or with Shift grow or shrink the range. Right expands a
        /// collapsed group or enters an expanded one, and Left collapses a group or moves up to the
        /// parent.
        /// </summary>
        internal bool OnArrowKeyPressed(Key key)
        {
            Item item = null;
            if (mSelectionAnchor == null || mSelection.Count == 0)
            {
                // Up starts from the last row and any other key from the first. A row whose direct
                // parent is collapsed is replaced by that parent, because the row itself is
                // hidden.
                var now = key == Key.Up ? mAtomItems.Last() : mAtomItems.First();
                item = now.LevelUp == null || now.LevelUp.Expanded ? now : now.LevelUp;
            }
            else if (key == Key.Up || key == Key.Down)
            {
                //Move selection up or down
                if (UI.ShiftPressed)
                {
                    // Shift moves the far end, not the anchor, so each press changes the range by
                    // one row. At the top or bottom, it is null and the method returns false.
                    var it = key == Key.Down ? GetItemAfter(ShiftSelectedTo) : GetItemBefore(ShiftSelectedTo);
                    if (it != null)
                    {
                        ShiftSelectTo(it);
                        BringIntoView(it);
                        UpdateHubSelection();
                        return true;
                    }
                }
                else item = key == Key.Down ? GetItemAfter(SelectionAnchor) : GetItemBefore(SelectionAnchor);
            }
            else if (key == Key.Right || key == Key.Left)
            {
                //open/close groups
                if (SelectionAnchor is GroupItem g)
                {
                    if (key == Key.Right)
                    {
                        // On an expanded group, Right steps to the group's first atom row; if that
                        // row sits in a deeper collapsed group, BringIntoView below expands its
                        // ancestors.
                        if (g.Expanded)
                            item = mAtomItems[g.StartIndex];
                        else
                        {
                            g.Expanded = true;
                            // Visibility of child rows has changed, so the panel is measured again
                            // and refilled.
                            Refresh(true);
                            return true;
                        }
                    }
                    else
                    {
                        if (g.Expanded)
                        {
                            g.Expanded = false;
                            Refresh(true);
                            return true;
                        }
                        else if (g.LevelUp != null)
                            item = g.LevelUp;
                    }
                }
                else if (SelectionAnchor.LevelUp != null && key == Key.Left)
                {
                    item = SelectionAnchor.LevelUp;
                }
            }
            // Any single-row move replaces the whole selection and makes that row the new anchor.
            if (item != null)
            {
                ClearSelection();
                item.IsSelected = true;
                SelectionAnchor = item;
                BringIntoView(item);
                UpdateHubSelection();
                return true;
            }
            return false;
        }
        public void Reset()
        {
            // The list is rebuilt only when the manager reports that resetting changed something.
            if (mSeq.Reset())
                UpdateList();
        }
        public void ExpandOrCollapse(bool iExpand)
        {
            // Only groups that have a parent change, that is part and slice groups; top-level
            // frame groups are never given a parent and keep their state.
            mDynamicPanel.Items.OfType<GroupItem>().Where(g => g.LevelUp != null).ForEach(g => g.Expanded = iExpand);
            Refresh(true);
        }
        public bool HasSelection => mSelection.Count > 0;
        private List<Item> Selection => mSelection;
        private List<CutAtomItem> Atoms => mAtomItems;
        /// <summary>
        /// Group rows are skipped, so only atom rows count here.
        /// </summary>
        private IEnumerable<CutAtomItem> SelectedAtoms => mSelection.OfType<CutAtomItem>();
		#region selection
        /// <summary>
        /// Called only from Item.IsSelected; the most recently selected row sets CurrentAtom to its
        /// first atom index.
        /// </summary>
        private void AddToSelection(Item item)
		{
            mSelection.Add(item);
            VM.CurrentAtom = item.StartIndex;
        }
		/// <summary>
		/// Each deselection removes entry 0 through RemoveFromSelection, so the loop ends;
		/// deselecting a group also clears its atoms through GroupItem.OnSelectionChanged.
		/// </summary>
		private void ClearSelection()
		{
			while (mSelection.Count > 0)
                mSelection[0].IsSelected = false;
			VM.CurrentAtom = 0;
		}
		/// <summary>
		/// Returns false if the row was not selected; CurrentAtom goes back to 0 only when the last
		/// selected row is removed.
		/// </summary>
		private bool RemoveFromSelection(Item item)
		{
			if (mSelection.Remove(item))
			{
                if (mSelection.Count == 0)
                    VM.CurrentAtom = 0;
                return true;
            }
            return false;
		}
        /// <summary>
        /// Rebuilds the table selection from the hub's CutAtom selection; atoms without a row are
        /// skipped and the last matched row becomes the anchor. Scrolling happens only when exactly
        /// one row ends up selected.
        /// </summary>
        private void OnVMSelectionChanged(object sender, EventArgs e)
        {
            if (SettingVMSelection)
                return;
            ClearSelection();
            foreach (var atom in Hub.GetSelection<CutAtom>())
            {
                if (mAtomToItemMap.TryGetValue(atom, out var item))
                {
                    item.IsSelected = true;
                    SelectionAnchor = item;
                }
            }
            if (mSelection.Count == 1)
                BringIntoView(mSelection[0]);
        }
        /// <summary>
        /// Only atom rows are pushed to the hub; a selected group takes part through its atoms,
        /// which GroupItem.OnSelectionChanged selects with it. The flag is cleared in finally even
        /// if the hub call throws.
        /// </summary>
        private void UpdateHubSelection()
        {
            try
            {
                SettingVMSelection = true;
                var a = mSelection.OfType<CutAtomItem>().Select(a => a.Atom).ToArray();
                if (a.Length > 0)
                    BHub.Selection = a;
                else BHub.ClearSelection();
            }
            finally { SettingVMSelection = false; }
        }
        /// <summary>
        /// Selects every row between the anchor and to, by atom index. Anchor atom 5 and target
        /// group 8..12 gives 5..12; anchor atom 10 and target atom 3 gives 3..10.
        /// </summary>
        private void ShiftSelectTo(Item to)
        {
            if (SelectionAnchor == null)
                return;

            int first, last;
            if (SelectionAnchor.StartIndex <= to.StartIndex)
            {
                first = SelectionAnchor.StartIndex;
                last = to.EndIndex;
            }
            else
            {
                first = to.StartIndex;
                last = SelectionAnchor.EndIndex;
            }
            ClearSelection();
            // For each atom, its ancestors are walked outward, and each one that lies wholly
            // inside the range is selected. i jumps to that ancestor's end, so its atoms are not
            // visited again. The walk stops at the first ancestor reaching outside the range.
            // Example: for range 5..12, atom 8 in part 8..10 in frame 0..20 selects the part, sets
            // i to 10 and stops at the frame.
            for (int i = first; i <= last; ++i)
            {
                var item = mAtomItems[i];
                for (var upvar = item.LevelUp; upvar != null; upvar = upvar.LevelUp)
                {
                    if (upvar.StartIndex < first || upvar.EndIndex > last)
                        break;
                    upvar.IsSelected = true;
                    i = upvar.EndIndex;
                }
                // An atom already selected by its group's cascade is left alone, so no selection
                // event repeats.
                if (!item.IsSelected)
                    item.IsSelected = true;
            }
            // The far end is remembered for the next shift press.
            ShiftSelectedTo = to;
        }
        #endregion
        #region autosim
        /// <summary>
        /// 0 starts playing and rewinds to the first atom if the end was already reached, 1 stops,
        /// and 2 stops and rewinds; 0 is ignored while the timer is running.
        /// </summary>
        void OnTransport(int cmd)
		{
            if (cmd == 0 && !mTimer.IsEnabled)
            {
                if (mVM.CurrentAtom >= mSeq.Count)
                    mVM.CurrentAtom = 0;
                mTimer.Start();
            }
            else if (cmd == 1)
            {
                mTimer.Stop();
            }
            else if (cmd == 2)
            {
                mTimer.Stop();
                mVM.CurrentAtom = 0;
            }
        }
        /// <summary>
        /// Toggles the timer without rewinding; the leftover fraction is cleared so a new run
        /// starts evenly.
        /// </summary>
        internal void StartOrStopSim()
        {
            if (mTimer.IsEnabled)
                mTimer.Stop();
            else
                mTimer.Start();
            mIncrement = 0;
        }
		/// <summary>
		/// The slider value is the number of atoms per tick. With 0.4 the sums are 0.4, 0.8, 1.2,
		/// so one atom is advanced on the third tick and 0.2 is kept. With 2.5 the steps go 2, then
		/// 3 on the next tick.
		/// </summary>
		void TimerTicked(object a, EventArgs b)
		{
            mIncrement += mSpeedSlider.Value;
            if (mIncrement < 1)
                return;
            if (mVM.CurrentAtom < mSeq.Count)
                mVM.CurrentAtom += (int)mIncrement;
            else
                mTimer.Stop();
            // Only the fraction is carried forward.
            mIncrement -= (int)mIncrement;
        }
        #endregion
		#endregion

		#region content handling
		/// <summary>
		/// Creates a row the first time an atom is seen and reuses it after that.
		/// </summary>
		private CutAtomItem GetAtomItem(CutAtom atom)
        {
            if (!mAtomToItemMap.TryGetValue(atom, out var item))
                mAtomToItemMap[atom] = item = new CutAtomItem(atom, this);
            return item;
        }
        private CutAtomItem GetItemAt(int index) => mAtomItems[index];
        /// <summary>
        /// Next visible row in atom order. From an atom it goes to the next atom; from an expanded
        /// group to its own first atom; from a collapsed group to the atom after its end, so a
        /// collapsed group 4..7 leads to atom 8. A row under a collapsed parent is replaced by the
        /// parent, and the end of the list gives null.
        /// </summary>
        private Item GetItemAfter(Item item)
        {
            int index = mAtomItems.Count;
            if (item is CutAtomItem atom)
                index = atom.Index + 1;
            else if (item is GroupItem group)
                index = group.Expanded ? group.StartIndex : group.EndIndex + 1;
            if (index >= mAtomItems.Count)
                return null;
            var now = mAtomItems[index];
            return now.LevelUp == null || now.LevelUp.Expanded ? now : now.LevelUp;
        }
        /// <summary>
        /// Previous visible row. From an atom it goes to the atom before; from a group to the atom
        /// before its start. A hidden row is swapped for its collapsed parent, and index -1 gives
        /// null.
        /// </summary>
        private Item GetItemBefore(Item item)
        {
            int index = -1;
            if (item is CutAtomItem atom)
                index = atom.Index - 1;
            else if (item is GroupItem group)
                index = group.StartIndex - 1;
            if (index < 0)
                return null;
            var now = mAtomItems[index];
            return now.LevelUp == null || now.LevelUp.Expanded ? now : now.LevelUp;
        }
        /// <summary>
        /// pt is in scroll viewer coordinates. Adding the offset gives the content position, and
        /// each visible row takes an ItemHeight band. With pt.Y 40 and offset 100, content y is
        /// 140, which falls in the eighth visible row (126 to 144). Points past the last row give
        /// null.
        /// </summary>
        private Item GetItemUnder(Point pt)
        {
            pt.Y += mScroll.VerticalOffset;
            var y = 0.0;
            foreach (var item in mDynamicPanel.Items)
            {
                if (item.Visibility == Visibility.Collapsed)
                    continue;
                if (pt.Y - y < ItemHeight)
                    return item;
                y += ItemHeight;
            }
            return null;
        }
        /// <summary>
        /// Searches cyclically for a final atom whose part tilts and cannot drop, starting after
        /// the highest selected atom index. With 10 rows and start 3, it checks 3 to 9, wraps, then
        /// checks 0 to 2 and stops once i equals start - 1. If nothing is found, the selection is
        /// unchanged.
        /// </summary>
        private void GoToNextTippingContour()
        {
            int start = 0;
            if (SelectedAtoms.Any())
                start = (SelectedAtoms.Select(a => a.Index).Max() + 1) % mAtomItems.Count;
            int i = start;
            while (true)
            {
                if (mAtomItems[i].Atom.IsFinal && mAtomItems[i].Atom.Entity.FreedomState == CutEntity.EFreedomStates.TiltingPartCannotDrop)
                {
                    ClearSelection();
                    mAtomItems[i].IsSelected = true;
                    SelectionAnchor = mAtomItems[i];
                    UpdateHubSelection();
                    BringIntoView(mAtomItems[i]);
                    return;
                }
                // Setting i to -1 makes the ++i below wrap to row 0. With start 0 this same -1
                // equals start - 1, so the loop ends after a full pass.
                if (i == mAtomItems.Count - 1)
                    i = -1;
                if (i == start - 1)
                    break;
                ++i;
            }
        }
        /// <summary>
        /// The same cyclic search as GoToNextTippingContour, but it stops on the next row that
        /// reports a warning.
        /// </summary>
        private void GoToNextWarning()
        {
            int start = 0;
            if (SelectedAtoms.Any())
                start = (SelectedAtoms.Select(a => a.Index).Max() + 1) % mAtomItems.Count;
            int i = start;
            while (true)
            {
                if (mAtomItems[i].HasWarning)
                {
                    ClearSelection();
                    mAtomItems[i].IsSelected = true;
                    SelectionAnchor = mAtomItems[i];
                    UpdateHubSelection();
                    BringIntoView(mAtomItems[i]);
                    return;
                }
                if (i == mAtomItems.Count - 1)
                    i = -1;
                if (i == start - 1)
                    break;
                ++i;
            }
        }
		#endregion
		#region controler content
		/// <summary>
		/// Builds the panel from top to bottom: transport bar, an optional sequence checkbox, the
		/// scrolling row list, the highlight counters and the traverse-time text. UpdateList runs
		/// last because it writes into the counters and the traverse text created here.
		/// </summary>
		private void MakeContent()
        {
            var g = new StackPanel();
            Child = g;

            #region transport controls
            var transport = new DockPanel { Margin = Geo.Thk(0, 0, 0, 3) };
            g.Add(transport);

            // The three transport buttons map to OnTransport commands 0, 1 and 2.
            transport.Add(new Border { Child = UI.Icon("play") }
                .SetMargin(3, 3, 0, 0)
                .SetTooltip(54)
                .Perform(DockPanel.SetDock, Dock.Left)
                .Perform(d => d.MouseDown += (a, b) => OnTransport(0)));
            transport.Add(new Border { Child = UI.Icon("stop") }
                .SetMargin(8, 3, 0, 0)
                .SetTooltip(55)
                .Perform(DockPanel.SetDock, Dock.Left)
                .Perform(d => d.MouseDown += (a, b) => OnTransport(1)));
            transport.Add(new Border { Child = UI.Icon("skip-to-start") }
                .SetMargin(8, 4, 0, 0)
                .SetTooltip(56)
                .Perform(DockPanel.SetDock, Dock.Left)
                .Perform(d => d.MouseDown += (a, b) => OnTransport(2)));

            // The slider range is the per-tick atom step used by TimerTicked.
            mSpeedSlider = new SpeedSlider
            {
                Minimum = 0.1,
                Maximum = 4,
                Value = 2,
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,

                HorizontalAlignment = HorizontalAlignment.Right,
                Focusable = false,
                Margin = Geo.Thk(0, 6, 6, 0),
                Width = 100
            };
            transport.Add(mSpeedSlider);
            DockPanel.SetDock(mSpeedSlider, Dock.Right);
            mSpeedSlider.SetTooltip(937);
            // Attached once; the constructor is the only caller of MakeContent.
            mTimer.Tick += TimerTicked;
            #endregion

            // Only technologies that are not FlatArrangers get this checkbox, bound to
            // RetainNativeSeq on the technology object.
            if (mFa == null)
            {
                g.Add(new Separator { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = Geo.Thk(0, 0, 0, 3) });
                var retainNativeSeqBtn = new CheckBox
                {
                    Content = 6068.XL(),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = Geo.Thk(0, 0, 0, 3)
                };
                retainNativeSeqBtn.SetBinding(ToggleButton.IsCheckedProperty, new Binding("RetainNativeSeq") { Source = mTech });
                g.Add(retainNativeSeqBtn);
            }

            // The height is at least 400 and otherwise the main height minus 400 or a quarter of
            // it, whichever is smaller. 1000 gives 750, 2000 gives 1600 and 600 gives 450.
            g.Add(mScroll = new ScrollViewer
            {
                Height = Math.Max(400, BA.RCMain.Height - Math.Min(400.0, BA.RCMain.Height * 0.25)),
                VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                Padding = new Thickness(1),
                Background = UI.MakeBrush(0x60FFFFFF),
                Focusable = false
            });

            // DynamicStack hooks the viewer's scroll changes to refill itself.
            mScroll.Content = mDynamicPanel = new DynamicStack(mScroll);

            #region highlights
            var highlights = new StackPanel { Orientation = Orientation.Horizontal, Margin = Geo.Thk(0, 0, 0, 3), HorizontalAlignment = HorizontalAlignment.Center };

            // The warning icon's visibility is bound to the count's, so hiding the count at zero
            // hides the icon too.
            FrameworkElement highlight = new Border { Background = FBrush.WarnCell, Padding = new Thickness(2), Child = UI.Icon("exclaim"), ToolTip = Markdown.Render(6066.XL()) };
            highlights.Children.Add(highlight);
            highlights.Children.Add(mWarningsCountCtl = new TextBlock { Text = "0", Margin = Geo.Thk(2, 2, 16, 2), VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.SemiBold, FontSize = Theme.StdFontSize });
            highlight.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = mWarningsCountCtl });
            // Clicking the icon jumps to the next row with a warning, wrapping around.
            highlight.AddClickHandler((s, e) => GoToNextWarning());

            highlight = UI.GetUIIcon("tilting-on-slats", 16, UI.EIconStyle.Normal)
                .ToImage()
                .SetTooltip(6067);
            highlights.Children.Add(highlight);
            highlights.Children.Add(mTippingCountCtl = new TextBlock { Text = "0", Margin = Geo.Thk(2), VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.SemiBold, FontSize = Theme.StdFontSize });
            highlight.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = mTippingCountCtl });
            // Clicking the tipping icon jumps to the next tipping contour, wrapping around.
            highlight.AddClickHandler((s, e) => GoToNextTippingContour());
            g.Add(highlights);
            #endregion

            g.Add(new Separator { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = Geo.Thk(0, 0, 0, 3) });
            // Width is limited to one row so long texts wrap under the list.
            g.Add(mTraverseTextCtl = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = Theme.StdFontSize, Margin = new Thickness(4, 2, 4, 2), MaxWidth = ItemWidth });
            UpdateList();
        }
		#endregion
		#region seq mgmt
		/// <summary>
		/// Asks the manager to move the selection; an empty range means nothing moved and nothing
		/// is refreshed. The range is widened by one row on each side, clamped to 0..Count, so the
		/// rows next to the moved block are refreshed too. For example 5..8 becomes 4..9, and 0..3
		/// becomes 0..4.
		/// </summary>
		private NRange MoveSelectionTo(int atomIndex, bool repeat, short targetFrame = -1)
        {
            var reordered = mSeq.MoveSelectionTo(atomIndex, repeat, targetFrame);
            if (!reordered.IsEmpty)
            {
                // Rows are rebuilt first, so mAtomItems matches the new order before the index
                // loop below.
                UpdateList();
                reordered.From = Math.Max(0, reordered.From - 1);
                reordered.ToExcluding = Math.Min(mSeq.Count, reordered.ToExcluding + 1);
                for (int i = reordered.From, iEnd = reordered.ToExcluding; i < iEnd; ++i)
                    mAtomItems[i].UpdateDetails();

                VM.RefreshAtoms(reordered);
                VM.RedrawTraverseLines();
            }
            return reordered;
        }
        /// <summary>
        /// Measuring again is needed when rows were shown or hidden; refilling alone is enough
        /// after scrolling.
        /// </summary>
        private void Refresh(bool invalidateMeasure)
        {
            if (invalidateMeasure)
                mDynamicPanel.InvalidateMeasure();
            mDynamicPanel.Refresh();
        }
        /// <summary>
        /// Rebuilds the row list from the sequence. In grouped mode a stack holds the open groups
        /// from frame down to the innermost group. Each atom first closes the groups it no longer
        /// belongs to. A new frame group opens when none is left. Sub-groups are then added until
        /// none is offered, and the atom hangs under the innermost group.
        /// </summary>
        private void UpdateList()
        {
            mAtomItems.Clear();
            mDynamicPanel.ClearChildren();
            if (mFa != null)
            {
                var groups = new Stack<GroupItem>();
                int partCount = 1;
                // Each new frame moves this one letter on, so part labels read 1a, 2a in the first
                // frame and 1b in the next.
                char multiBeamEtiquette = (char)96; //(prefix one by 'a', 'b', etc when Lasts exist
                // Letters are added only when the machine has a punch or more than one cut head
                // and some atom lies outside frame 0.
                bool lastsExist = (mTech.Config.Machine.Punch != null || mTech.Config.Machine.Cut.HeadCount > 1) && mSeq.Atoms.Any(x => x.NFrame != 0);
                for (int i = 0; i < mSeq.Count; ++i)
                {
                    var atom = mSeq[i];
                    var item = GetAtomItem(atom);
                    // Index is set before the add, so it equals the row's position.
                    item.Index = mAtomItems.Count;
                    // Labels are cleared so that only the atom that opens a part carries one;
                    // InteractiveSeqWidget picks only labelled atoms.
                    atom.Label = null;
                    mAtomItems.Add(item);

                    // Example: three atoms of part A followed by part B in one frame. Atom 3 fails
                    // A's Belongs, so A is closed at index 2 and popped, and the frame then
                    // creates part B, labelled 2.
                    while (groups.Count > 0 && !groups.Peek().Belongs(item.Atom))
                    {
                        // Closing a group may mark it selected if all of its atoms already are.
                        groups.Peek().SetEndIndex(i - 1);
                        groups.Pop();
                    }
                    if (groups.Count == 0)
                    {
                        var newGroup = CreateBaseGroup(item, i);
                        groups.Push(newGroup);
                        mDynamicPanel.AddChild(newGroup);

                        // Part numbering restarts at 1 in each frame.
                        partCount = 1;
                        multiBeamEtiquette = (char)((int)multiBeamEtiquette + 1);
                    }
                    // Frames offer part or slice groups and other groups offer none, so this loop
                    // adds at most one level per atom here.
                    while (true)
                    {
                        var parent = groups.Peek();
                        var addition = parent.CreateSubGroupFor(item, i);
                        if (addition == null)
                        {
                            item.LevelUp = parent;
                            // A row is hidden only when its direct parent is collapsed.
                            item.Visibility = parent.Expanded ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                        addition.LevelUp = parent;
                        addition.Visibility = parent.Expanded ? Visibility.Visible : Visibility.Collapsed;
                        groups.Push(addition);
                        if (addition is PartItem)
                        {
							// The label goes on the atom that opened the part.
							atom.Label = lastsExist ? $"{partCount}{multiBeamEtiquette}" : partCount.ToString();
							++partCount;
                        }
                        mDynamicPanel.AddChild(addition);
                    }
                    mDynamicPanel.AddChild(item);
                }
                // Groups still open at the end are closed at the last atom.
                foreach (var group in groups)
                    group.SetEndIndex(mSeq.Count - 1);
            }
            else
            {
                // In flat mode every row sits at top level and the Index setter writes a numeric
                // label on each atom.
                foreach (var atom in mSeq.Atoms)
				{
					var item = GetAtomItem(atom);
					item.Index = mAtomItems.Count;
					mAtomItems.Add(item);
					mDynamicPanel.AddChild(item);
				}
            }
            UpdateTraverseTime();
            UpdateWarningsSummary();
            mDynamicPanel.Refresh();
        }
        private GroupItem CreateBaseGroup(CutAtomItem item, int atomIndex) => new FrameItem(item.Atom.NFrame, atomIndex, true, this);
        /// <summary>
        /// The original time is added only when the two values differ after rounding to two
        /// decimals; 12.341 against 12.344 shows a single value.
        /// </summary>
        private void UpdateTraverseTime()
        {
            mTraverseTextCtl.Text = 6010.XL() + " " + mSeq.TraverseTime.ToS(2);
            if (Math.Round(mSeq.TraverseTime, 2) != Math.Round(mSeq.TraverseTimeOriginal, 2))
                mTraverseTextCtl.Text += " (" + 6011.XL() + " " + mSeq.TraverseTimeOriginal.ToS(2) + ")";
        }
        /// <summary>
        /// Counts rows with warnings and tipping parts for the summary. The position predicate is
        /// set first, because HasWarning reads it.
        /// </summary>
        private void UpdateWarningsSummary()
        {
            int nWarn = 0, nTipped = 0;
            ContourPosCheckPred = null;
            if (mTech is Layout layout && !mTech.Config.Machine.WillSheetFitInMachiningBound(layout.SheetSize))
            {
                // The bounds are reset before IsContourOutsideMachiningBound is used as the
                // predicate.
                layout.ResetSheetMachiningBounds();
                ContourPosCheckPred = layout.IsContourOutsideMachiningBound;
            }
            foreach (var item in mAtomItems)
            {
                if (item.HasWarning)
                    ++nWarn;
                if (item.Atom.IsFinal && item.Atom.Entity.FreedomState == CutEntity.EFreedomStates.TiltingPartCannotDrop)
                    ++nTipped;
            }
            mWarningsCountCtl.Text = nWarn.ToString();
            mWarningsCountCtl.Visibility = nWarn > 0 ? Visibility.Visible : Visibility.Collapsed;
            mTippingCountCtl.Text = nTipped.ToString();
        }
        #endregion

        /// <summary>
        /// Base for every table row: fixed size, selection state and highlight, hover details, and
        /// click handling through LongClick.
        /// </summary>
        private abstract class Item : Border
        {
            public readonly CutSeqTable Table;
            private GroupItem mlevelUp;
            private bool mSelected;
            private bool mClickAttached;
            protected readonly StackPanel Panel;
            /// <summary>
            /// Shared by all rows and frozen, so the brushes are immutable.
            /// </summary>
            protected static SolidColorBrush sMouseOverBgrd, sSelectedBgrd;
            static Item()
            {
                sMouseOverBgrd = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));
                sSelectedBgrd = new SolidColorBrush(Color.FromArgb(30, 50, 50, 255));
                sMouseOverBgrd.Freeze();
                sSelectedBgrd.Freeze();
            }
            public Item(CutSeqTable table)
            {
                Table = table;
                Loaded += OnLoaded;
                Width = ItemWidth;
                BorderBrush = Brushes.Navy;
                Child = Panel = new StackPanel { Orientation = Orientation.Horizontal };
                HorizontalAlignment = HorizontalAlignment.Left;
                Background = Brushes.Transparent;
                Height = ItemHeight;
            }
            /// <summary>
            /// Keeps the parent's Children set in step and indents the content 10 units per
            /// ancestor. An atom in a part inside a frame gets 20; an atom directly under a frame
            /// gets 10.
            /// </summary>
            public GroupItem LevelUp
            {
                get => mlevelUp;
                set
                {
                    if (value != mlevelUp)
                    {
                        if (mlevelUp != null)
                            mlevelUp.Children.Remove(this);
                        mlevelUp = value;
                        if (mlevelUp != null)
                            mlevelUp.Children.Add(this);

                        var group = value;
                        int level = 0;
                        for (; group != null; group = group.LevelUp)
                            ++level;
                        Panel.Margin = new Thickness(level * 10, 0, 0, 0);
                    }
                }
            }
            /// <summary>
            /// The only place where the table's selection list changes. The list is updated before
            /// the background changes and before OnSelectionChanged runs, so group cascades see the
            /// current list. The inequality check stops cascades from looping.
            /// </summary>
            public bool IsSelected
            {
                get => mSelected;
                set
                {
                    if (mSelected != value)
                    {
                        mSelected = value;
                        if (mSelected)
                        {
                            Table.AddToSelection(this);
                            ShowDetails();
                        }
                        else
                        {
                            Table.RemoveFromSelection(this);
                            HideDetails();
                        }
                        if (mSelected)
                            Background = sSelectedBgrd;
                        else Background = Brushes.Transparent;
                        OnSelectionChanged();
                    }
                }
            }
            public abstract int StartIndex { get; }
            public abstract int EndIndex { get; }

            /// <summary>
            /// Selected rows keep their highlight and details while the mouse passes over them.
            /// </summary>
            protected override void OnMouseEnter(MouseEventArgs e)
            {
                if (!mSelected)
                {
                    Background = sMouseOverBgrd;
                    ShowDetails();
                }
            }
            protected override void OnMouseLeave(MouseEventArgs e)
            {
                if (!mSelected)
                {
                    Background = Brushes.Transparent;
                    HideDetails();
                }
            }
            /// <summary>
            /// Loaded fires again whenever DynamicStack puts the row back into view, so the flag
            /// lets each row create exactly one LongClick.
            /// </summary>
            protected virtual void OnLoaded(object sender, RoutedEventArgs e)
            {
                if (mClickAttached)
                    return;
                mClickAttached = true;
                new LongClick(this, OnLongClick, OnShortClick);
            }
            protected virtual void ShowDetails() { }
            protected virtual void HideDetails() { }
            protected abstract void OnSelectionChanged();
            /// <summary>
            /// Shift selects a range from the anchor; Ctrl toggles this row; a plain click makes it
            /// the only selection. The anchor moves only if the row ends up selected, so a Ctrl
            /// deselection keeps the old anchor.
            /// </summary>
            private void OnShortClick(FrameworkElement s)
            {
                if (Table.SettingVMSelection)
                    return;
                if (UI.ShiftPressed)
                    Table.ShiftSelectTo(this);
                else
                {
                    if (UI.CtrlPressed)
                        IsSelected = !IsSelected;
                    else
                    {
                        Table.ClearSelection();
                        IsSelected = true;
                    }
                    if (IsSelected)
                        Table.SelectionAnchor = this;
                }
                Table.UpdateHubSelection();
            }
            /// <summary>
            /// A long press on an unselected row selects it first, then starts an AtomDragger for
            /// the current selection.
            /// </summary>
            private void OnLongClick(FrameworkElement s)
            {
                if (!IsSelected)
                    OnShortClick(s);
                if (IsSelected)
                    new AtomDragger(Table);
            }
            /// <summary>
            /// Virtual so groups can show or hide their descendants together.
            /// </summary>
            internal virtual void Show() => Visibility = Visibility.Visible;
            internal virtual void Hide() => Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Row for one atom. Its visual content is built lazily, on first Loaded or first
        /// selection, because DynamicStack loads only rows in view. Until then IsContentUnprepared
        /// is true and the update methods return early.
        /// </summary>
        private sealed class CutAtomItem : Item
        {
            #region members
            public readonly CutAtom Atom;

            private int mIndex;
            private TextBlock mIndexLabel;
            private Image mHeadImage;
            private Image mFreedomImage;
            private Image mMachineStopImage;
            private Border mWarningArea;
            private StackPanel mDetailsPanel;

            #endregion
            #region life

            public CutAtomItem(CutAtom atom, CutSeqTable table) : base(table)
            {
                Atom = atom;
                Panel.Margin = new Thickness(20, 0, 0, 0);
			}
            #endregion
            #region accs
            /// <summary>
            /// Index in table
            /// </summary>
            public int Index
            {
                // The value == 0 test lets assigning position 0 to a new row take effect, since
                // the field already holds the default 0 and the label would otherwise never be
                // written.
                get => mIndex;
                set
                {
                    if (mIndex != value || value == 0)
                    {
                        mIndex = value;
                        // In flat mode the atom's label is its 1-based position; in grouped mode
                        // UpdateList sets labels.
                        if (Table.mFa == null)
                            Atom.Label = (value + 1).ToString();
                        if (!IsContentUnprepared)
                        {
                            mIndexLabel.Text = (mIndex + 1).ToString();
                            UpdateDetails();
                        }
                    }
                }
            }
            public override int StartIndex => mIndex;
            public override int EndIndex => mIndex;
            /// <summary>
            /// Warnings are recomputed on every read.
            /// </summary>
            public bool HasWarning => GetWarnings() != null;

			#endregion
            #region
            public bool IsContentUnprepared => mIndexLabel == null;

            protected override void OnLoaded(object sender, RoutedEventArgs e)
            {
                base.OnLoaded(sender, e);
                if (IsContentUnprepared)
                    MakeContent();
            }
            /// <summary>
            /// Details fade in over 0.2 and out over 0.1 by animating the details panel's opacity.
            /// </summary>
            protected override void ShowDetails()
            {
                if (IsContentUnprepared)
                    return;
                UI.AnimateProps(mDetailsPanel, 0.2, null,
                    UIElement.OpacityProperty, 1.0);
            }
            protected override void HideDetails()
            {
                if (IsContentUnprepared)
                    return;
                UI.AnimateProps(mDetailsPanel, 0.1, null,
                    UIElement.OpacityProperty, 0.0);
            }
            /// <summary>
            /// Refreshes the warning marker and the head and freedom icons after the sequence
            /// around this atom changed.
            /// </summary>
            public void UpdateDetails()
            {
                if (IsContentUnprepared)
                    return;

                string warning = GetWarnings();
                if (warning == null)
                    mWarningArea.Visibility = Visibility.Hidden;
                else
                {
                    mWarningArea.ToolTip = warning;
                    mWarningArea.Visibility = Visibility.Visible;
                }
                SetHeadImage();
                SetFreedomImage();
            }
            private string GetWarnings() => Atom.GetWarnings(Table.ContourPosCheckPred);
            private Image GetIcon(string name, int tooltip)
            {
                var icon = UI.Icon(name);
                icon.ToolTip = tooltip.XL();
                return icon;
            }
            /// <summary>
            /// Selection can arrive before the row was ever loaded, for example from the hub, so
            /// the content is built here if needed. Only the warning background and tooltips
            /// change, since icons do not depend on selection.
            /// </summary>
            protected override void OnSelectionChanged()
            {
                if (IsContentUnprepared)
                    MakeContent();
                mWarningArea.Background = IsSelected ? FBrush.WarnCellSelected : FBrush.WarnCell;
                SetHeadImage(true);
                SetMachineStopImage(true);
            }
            /// <summary>
            /// Builds, left to right: the warning marker, the type icon, the 1-based position, the
            /// length and a details panel holding the head, freedom and machine-stop icons.
            /// </summary>
            private void MakeContent()
            {
                mWarningArea = new Border
                {
                    Background = FBrush.WarnCell,
                    Padding = new Thickness(2, 1, 0, 1),
                    Child = UI.Icon("exclaim"),
                    Margin = new Thickness(-20, 0, 0, 0)
                };
                var warn = GetWarnings();
                if (warn == null)
                    mWarningArea.Visibility = Visibility.Hidden;
                else
                    mWarningArea.ToolTip = warn;
                Panel.Children.Add(mWarningArea);

                // The inner or outer icon is the default; a slice, common-line or island step,
                // pierce-only atom or marking step replaces it, checked in that order.
                var typeImage = Atom.IsInner ? (Atom.Entity.Tech is CLGroup ? GetIcon("island", 6371) : GetIcon("inner", 6135)) : GetIcon("outer", 6136);
                if (Atom.Step is SliceCut)
                    typeImage = GetIcon("SliceSheet", 6138);   
                else if (Atom.Step is CLLaserCut cl)
                {
                    if (cl.Type == CLLaserCut.EType.CommonLine)
                        typeImage = GetIcon("commonline", 6370);
                    else if (cl.Type == CLLaserCut.EType.Island)
                        typeImage = GetIcon("island", 6371);

                }
                else if (Atom.PierceOnly)
                    typeImage = GetIcon("asterisk", 6137);
                else if (Atom.Step.IsMarking)
                    typeImage = GetIcon("marking", 6139);

                Panel.Children.Add(typeImage);
                typeImage.Margin = new Thickness(4, 1, 0, 1);

                Panel.Children.Add(mIndexLabel = new TextBlock { Text = (mIndex + 1).ToString(), Margin = new Thickness(4, 1, 0, 1), MinWidth = 25 });
                TextBlock lengthLabel = new TextBlock { Text = "0", Margin = new Thickness(4, 1, 0, 1), Width = 45, TextTrimming = TextTrimming.CharacterEllipsis };
                // For stitch cuts, shows the first contour's radius (prefixed R) for a circle, or
                // its perimeter otherwise, followed by x and the contour count.
                if (Atom.Step is StitchCut sew) {
                    string pathLength = null;
                    if (sew.Contours.First().IsCircle)
                    {
                        pathLength = "R" + UI.ToSLen(sew.Contours.First()[0].Radius);
                        lengthLabel.SetTooltip(6404);
                    }
                    else
                    {
                        pathLength = UI.ToSLen(sew.Contours.First().Perimeter);
                        lengthLabel.SetTooltip(6405);
                    }
                    lengthLabel.Text = pathLength + " x " + sew.ContourCount;
                }
                else if (Atom.Step is LaserPathCut path)
                {
                    var pl = path.EntityPline.Pline;
                    if (pl.IsCircle)
                    {
                        lengthLabel.Text = "R" + UI.ToSLen(pl[0].Radius);
                        lengthLabel.SetTooltip(6404);
                    }
                    else
                    {
                        lengthLabel.Text = UI.ToSLen(pl.Perimeter);
                        lengthLabel.SetTooltip(6405);
                    }
                }
                lengthLabel.SetTooltipInitialShowDelay(2000);
                Panel.Children.Add(lengthLabel);
                Panel.Children.Add(mDetailsPanel = new StackPanel { Orientation = Orientation.Horizontal, Opacity = 0 });

                mDetailsPanel.Children.Add(mHeadImage = new Image { Stretch = Stretch.None, Margin = new Thickness(4, 1, 0, 1) });
                // Acts only on selected rows. Ctrl opens the height dialog when low-Z travel is
                // off; otherwise the travel mode is cycled. Handled stops the right click going
                // further.
                mHeadImage.MouseRightButtonDown += (a, b) => {
                    if (!IsSelected) 
                        return;
                    if (UI.CtrlPressed && !Atom.LowZTravelAfter)
                        PromptHeadPosition();
                    else ToggleLowZTravel();
                    b.Handled = true;
                };
                SetHeadImage();
                mDetailsPanel.Children.Add(mFreedomImage = new Image { Stretch = Stretch.None, Margin = new Thickness(8, 1, 0, 1) });
                SetFreedomImage();
                // Only Layout technologies get the machine-stop icon; SetMachineStopImage returns
                // early when it is null.
                if (Table.mTech is Layout)
                {
                    mDetailsPanel.Children.Add(mMachineStopImage = new Image { Stretch = Stretch.None, Margin = new Thickness(8, 1, 0, 1) });
                    mMachineStopImage.MouseRightButtonDown += (a, b) => {
                        if (!IsSelected)
                            return;
                        if (UI.CtrlPressed)
                        {
                            // With Ctrl, this atom's toggled value is written to every atom that
                            // has the same step, or the same entity and an identical step. All of
                            // them end up equal, even if they differed before.
                            bool toggledValue = !Atom.MachineStop;
                            foreach (var atom in this.Table.mSeq.Atoms)
                            {
                                if (atom.Step == Atom.Step ||
                                    (atom.Step.Entity == Atom.Step.Entity && atom.Step.IsIdentical(Atom.Step, true)))
                                {
                                    atom.MachineStop = toggledValue;
                                }
                            }
                        }
                        else
                        {
                            Atom.MachineStop = !Atom.MachineStop;
                        }
                        SetMachineStopImage();
                        b.Handled = true;
                    };
                    SetMachineStopImage();
                }
            }
            /// <summary>
            /// Places the height dialog left of the row's screen position and refreshes the head
            /// icon once RunDialog returns.
            /// </summary>
            private void PromptHeadPosition()
            {
                GlobDlg dlg = new GlobDlg(new TraverseHeightGlob(this), "Head Height")
                {
                    Owner = BA.MainWin
                };

                Point clickPoint = this.PointToScreen(new Point(0, 0));
                dlg.Left = clickPoint.X - 150;
                dlg.Top = clickPoint.Y;

                BA.RunDialog(dlg);
                SetHeadImage();
                BA.MainWin.Focus();
            }
            /// <summary>
            /// onlyTooltip is used on selection changes, when the icon stays the same. Selected
            /// rows get rendered markdown tooltips and others plain text. The height shown is the
            /// larger of the atom's safe height and the overshoot height, the same floor as
            /// TraverseHeightGlob.
            /// </summary>
            private void SetHeadImage(bool onlyTooltip = false)
            {
                if (IsContentUnprepared)
                    return;
                if (Atom.LowZTravelAfter)
                {
                    if (!onlyTooltip)
                        mHeadImage.Source = UI.GetUIIcon("headdown", 16, UI.EIconStyle.Normal);
                    mHeadImage.ToolTip = IsSelected ? (object)Markdown.Render(6024.XL()) : 6413.XL();
                    ToolTipService.SetShowDuration(mHeadImage, 10000);
                }
                else
                {
                    if (!onlyTooltip)
                    {
                        // The ping-pong variant of the up icon appears only when the machine
                        // supports ping-pong and this atom has not turned it off.
                        if (Atom.PingPongOff || !Table.mTech.Config.Machine.Cut.SupportsPingPong)
                            mHeadImage.Source = UI.GetUIIcon("headup", 16, UI.EIconStyle.Normal);
                        else mHeadImage.Source = UI.GetUIIcon("headupPP", 16, UI.EIconStyle.Normal);
                    }
                    if (IsSelected)
                        mHeadImage.ToolTip = Markdown.Render(Atom.PingPongOff ? 6289.XL(UI.WithUnit(Math.Max(Atom.SafeTraverseHeight, Table.mTech.Config.SettingsLaserSeq.OvershootHeight), 2)) : 6023.XL(UI.WithUnit(Math.Max(Atom.SafeTraverseHeight, Table.mTech.Config.SettingsLaserSeq.OvershootHeight), 2)));
                    else mHeadImage.ToolTip = (Atom.PingPongOff ? 6411 : 6412).XL(UI.WithUnit(Math.Max(Atom.SafeTraverseHeight, Table.mTech.Config.SettingsLaserSeq.OvershootHeight), 2));
                    ToolTipService.SetShowDuration(mHeadImage, 20000);
                }
            }
            /// <summary>
            /// Sets the stop or continue icon and a tooltip that depends on selection; with
            /// onlyTooltip the icon is kept.
            /// </summary>
            private void SetMachineStopImage(bool onlyTooltip = false)
            {
                if (IsContentUnprepared || mMachineStopImage == null)
                    return;
                if (Atom.MachineStop)
                {
                    if (!onlyTooltip)
                        mMachineStopImage.Source = UI.GetUIIcon("stopred", 16, UI.EIconStyle.Normal);
                    mMachineStopImage.ToolTip = IsSelected ? (object)Markdown.Render(6407.XL()) : 6409.XL();
                }
                else
                {
                    if (!onlyTooltip)
                        mMachineStopImage.Source = UI.GetUIIcon("continue", 16, UI.EIconStyle.Normal);
                    mMachineStopImage.ToolTip = IsSelected ? (object)Markdown.Render(6408.XL()) : 6410.XL();
                }
            }
            /// <summary>
            /// Shows the freedom icon only for a final atom whose entity is cut free, chosen by the
            /// entity's freedom state; otherwise the icon is collapsed.
            /// </summary>
            private void SetFreedomImage()
            {
                if (IsContentUnprepared)
                    return;
                if (Atom.IsFinal && Atom.Entity.IsCutFree)
                {
                    mFreedomImage.ToolTip = Atom.Entity.FreedomState.XL();
                    switch (Atom.Entity.FreedomState)
                    {
                        case CutEntity.EFreedomStates.SlidingOutOnSlats: mFreedomImage.Source = UI.GetUIIcon("fall-thru-slats", 16, UI.EIconStyle.Normal); break;
                        case CutEntity.EFreedomStates.FreeOnSlats: mFreedomImage.Source = UI.GetUIIcon("stable-on-slats", 16, UI.EIconStyle.Normal); break;
                        case CutEntity.EFreedomStates.TiltingPartCanDrop: mFreedomImage.Source = UI.GetUIIcon("sheetlock", 16, UI.EIconStyle.Normal); break;
                        case CutEntity.EFreedomStates.TiltingPartCannotDrop: mFreedomImage.Source = UI.GetUIIcon("tilting-on-slats", 16, UI.EIconStyle.Normal); break;
                        default: mFreedomImage.Visibility = Visibility.Collapsed; break;
                    }
                }
                else
                    mFreedomImage.Visibility = Visibility.Collapsed;
            }
			/// <summary>
			/// With ping-pong support, the travel mode cycles through three states: normal, then
			/// ping-pong off, then low-Z travel, then normal again. Without support it only toggles
			/// low-Z travel.
			/// </summary>
			private void ToggleLowZTravel()
			{
                if (Table.mTech.Config.Machine.Cut?.SupportsPingPong ?? false)
                {
					if (Atom.LowZTravelAfter)
					{
						Atom.LowZTravelAfter = Atom.PingPongOff = false;
						FX.Out(EOut.Status, 6021);
					}
					else if (Atom.PingPongOff)
					{
						Atom.LowZTravelAfter = true;
						Atom.PingPongOff = false;
						FX.Out(EOut.Status, 6022);
					}
					else
					{
						Atom.PingPongOff = true;
						FX.Out(EOut.Status, 6290);
					}
				}
                else
                {
					Atom.LowZTravelAfter = !Atom.LowZTravelAfter;
					if (Atom.LowZTravelAfter)
						FX.Out(EOut.Prompt, 6022);
					else FX.Out(EOut.Status, 6021);
				}

				SetHeadImage();
				// The manager's indexes are used directly on mAtomItems, so this relies on rows
				// matching sequence positions.
				if (Table.InterlockOn)
				{
					foreach (var index in Table.mSeq.GetIdenticalRoutingSituations(Atom))
                    {
                        Table.mSeq[index].LowZTravelAfter = Atom.LowZTravelAfter;
                        Table.mSeq[index].PingPongOff = Atom.PingPongOff;
                        Table.mAtomItems[index].SetHeadImage();
                    }
                }
                // Traverse lines depend on these flags, so they are redrawn after every toggle.
                Table.VM.RedrawTraverseLines();
            }
            #endregion
        }
        /// <summary>
        /// Row that heads a run of atoms StartIndex..EndIndex. Children holds the rows whose
        /// LevelUp is this group and is maintained by Item.LevelUp.
        /// </summary>
        private class GroupItem : Item
        {
            private bool mExpanded;
            private readonly int mStartIndex;
            private int mEndIndex;
            private Image mExpandIcon;
            private static RotateTransform sRotateXfm;
            public HashSet<Item> Children = new HashSet<Item>();
            static GroupItem()
            {
                sRotateXfm = new RotateTransform(180);
                sRotateXfm.Freeze();
            }
            /// <summary>
            /// Start and end are equal until UpdateList closes the group through SetEndIndex.
            /// </summary>
            public GroupItem(int atomStart, bool expanded, CutSeqTable table) : base(table)
            {
                mStartIndex = mEndIndex = atomStart;
                mExpanded = expanded;
			}
			/// <summary>
			/// Uses mExpandIcon, so each subclass calls AddExpander in its constructor before
			/// Expanded can change. Showing children lets nested groups reveal their own children
			/// only if they are expanded.
			/// </summary>
			public bool Expanded
            {
                get => mExpanded;
                set
                {
                    if (mExpanded != value)
                    {
                        mExpanded = value;
                        if (mExpanded)
                        {
                            mExpandIcon.LayoutTransform = null;
                            foreach (var item in Children)
                                item.Show();
                        }
                        else
                        {
                            mExpandIcon.LayoutTransform = sRotateXfm;
                            foreach (var child in Children)
                                child.Hide();
                        }
                    }
                }
            }
            public override int StartIndex => mStartIndex;
            public override int EndIndex => mEndIndex;
            public virtual bool Belongs(CutAtom atom) => false;
            public virtual GroupItem CreateSubGroupFor(CutAtomItem item, int atomIndex) => null;
            /// <summary>
            /// Closes the range. If every atom in it is already selected, the group marks itself
            /// selected too, so its highlight stays right after a rebuild. Example: atoms 4 to 6
            /// selected and range 4..6 gives a selected group.
            /// </summary>
            public void SetEndIndex(int k)
            {
                mEndIndex = k;
                if (!IsSelected)
                {
                    for (int i = mStartIndex; i <= mEndIndex; ++i)
                    {
                        if (!Table.GetItemAt(i).IsSelected)
                            return;
                    }
                    IsSelected = true;
                }
            }
            protected void AddExpander()
            {
                mExpandIcon = UI.Icon("expand-close");
                mExpandIcon.Margin = new Thickness(4, 1, 4, 1);
                // A 180-degree rotation is the collapsed look; the Expanded setter clears or
                // restores it.
                mExpandIcon.LayoutTransform = sRotateXfm;
                // Toggles this group, lays out again and marks the event handled, so it does not
                // bubble to the row.
                mExpandIcon.MouseDown += (s, e) =>
                {
                    Expanded = !Expanded;
                    Table.Refresh(true);
                    e.Handled = true;
                };
                Panel.Children.Add(mExpandIcon);
            }
            /// <summary>
            /// Copies the group's state to every atom in its range and to each atom's direct parent
            /// when that parent is a nested group. Each of those changes cascades in turn, and the
            /// IsSelected guard ends the chain.
            /// </summary>
            protected override void OnSelectionChanged()
            {
                for (int i = StartIndex; i <= EndIndex; ++i)
                {
                    var item = Table.GetItemAt(i);
                    item.IsSelected = this.IsSelected;
                    if (item.LevelUp != this)
                        item.LevelUp.IsSelected = this.IsSelected;
                }
            }
            /// <summary>
            /// A collapsed group shows only itself, so its children stay hidden.
            /// </summary>
            internal override void Show()
            {
                if (mExpanded)
                    foreach (var child in Children)
                        child.Show();
                base.Show();
            }
            internal override void Hide()
            {
                if (mExpanded)
                    foreach (var child in Children)
                        child.Hide();
                base.Hide();
            }

        }
        /// <summary>
        /// Top-level group for one frame number; atoms belong by frame, and each atom can open a
        /// part or slice sub-group.
        /// </summary>
        private sealed class FrameItem : GroupItem
        {
            public readonly short Frame;
            public FrameItem(short frame, int atomStart, bool expanded, CutSeqTable table) : base(atomStart, expanded, table)
            {
                Frame = frame;
                MakeContent();
			}
			public override bool Belongs(CutAtom atom) => atom.NFrame == Frame;
            public override GroupItem CreateSubGroupFor(CutAtomItem item, int atomIndex)
            {
                // Because rows are cached, item.LevelUp still points to the group from the
                // previous build, so the new group takes over that group's expanded state. On the
                // first build it starts collapsed.
                if (item.Atom.Entity.Pcmt != null)
                    return new PartItem(item.Atom.Entity.Pcmt, atomIndex, item.LevelUp?.Expanded ?? false, this.Table);
                if (item.Atom.Step is SliceCut)
                    return new SliceGroupItem(atomIndex, item.LevelUp?.Expanded ?? false, this.Table);
                return null;
            }
            private void MakeContent()
            {
                AddExpander();
                // The label text depends on whether the table can reposition, and the number shown
                // is 1-based.
                if (Table.mTech.Config.Machine.Table.CanReposition)
                    Panel.Children.Add(new TextBlock { Text = 6082.XL() + " " + (Frame + 1) });
                else Panel.Children.Add(new TextBlock { Text = 6310.XL() + " " + (Frame + 1) });
            }
        }
        /// <summary>
        /// Group for the atoms of one placement inside a frame.
        /// </summary>
        private sealed class PartItem : GroupItem
        {
            public readonly FlatArranger.Placement Pcmt;
            public PartItem(FlatArranger.Placement pcmt, int atomStart, bool expanded, CutSeqTable table) : base(atomStart, expanded, table)
            {
                Pcmt = pcmt;
                MakeContent();
			}
			/// <summary>
			/// The parent test keeps a placement that spans two frames split into one part row per
			/// frame.
			/// </summary>
			public override bool Belongs(CutAtom atom) => atom.Entity.Pcmt == Pcmt && (LevelUp == null || LevelUp.Belongs(atom));
            private void MakeContent()
            {
                AddExpander();
                var tb = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 0, 0) };
                tb.Inlines.Add(new Run { Text = Pcmt.PartID.ToString(), FontWeight = FontWeights.Bold });
                string partName = Pcmt.PartName;
                // Long names are cut to 16 characters plus an ellipsis; a 20-character name shows
                // its first 16.
                if (!partName.IsBlank())
                {
                    if (partName.Length > 16)
                        partName = partName.Substring(0, 16) + "…";
                    tb.Inlines.Add(new Run { Text = " (" + partName + ")", Foreground = Brushes.Purple });
                }
                else if (Pcmt.OriginalTech is CLGroup)
				{
                    tb.Inlines.Add(new Run { Text = " " + 6366.XL(), Foreground = Brushes.DarkGreen });
                }
                // The smaller trailing number is the placement ID, next to the bold part ID.
                tb.Inlines.Add(new Run { Text = "  " + Pcmt.ID.ToString(), FontSize = Theme.SmallFontSize });
                Panel.Children.Add(tb);
            }
        }
        /// <summary>
        /// Groups consecutive slice-cut atoms; any slice cut belongs.
        /// </summary>
        private sealed class SliceGroupItem : GroupItem
        {
            public SliceGroupItem(int atomStart, bool expanded, CutSeqTable table) : base(atomStart, expanded, table)
            {
                MakeContent();
			}
			public override bool Belongs(CutAtom atom) => atom.Step is SliceCut;
            private void MakeContent()
            {
                AddExpander();
                Panel.Children.Add(new TextBlock { Text = 6081.XL(), VerticalAlignment = VerticalAlignment.Center });
            }
        }
        /// <summary>
        /// Binds an atom's safe traverse height to a dialog text box, with the overshoot height as
        /// floor.
        /// </summary>
        private class TraverseHeightGlob : Glob
        {
            private CutAtom mAtom;
			private float mMinHeight;

			public TraverseHeightGlob(CutAtomItem item) : base(item) {
                mAtom = item.Atom;
                mMinHeight = item.Table.mTech.Config.SettingsLaserSeq.OvershootHeight;
            }
            public float TraverseHeight {
                // Reads as the larger of the floor and the stored value; with floor 2 and stored
                // 1, it shows 2.
                get => Math.Max(mMinHeight, mAtom.SafeTraverseHeight);
                set
                {
                    // Values not above the floor, within a tiny tolerance, are ignored, so typing
                    // the floor leaves the stored height as it was.
                    if (value > mMinHeight + 0.000001f)
                        mAtom.SafeTraverseHeight = value;
                }
            }
            public override void GetUI(List<GElement> set)
            {
                set.Add(new GTextBox(EGTag.Height, this, nameof(TraverseHeight), mMinHeight, 500, 5));
            }
        }
        /// <summary>
        /// Drag-reorders the selected rows inside the scroll viewer, marking the drop position with
        /// a top or bottom border line on the row under the pointer.
        /// </summary>
        private class AtomDragger : MouseDragger
        {
            private CutSeqTable mTable;
            private ScrollViewer mScroll;
            private double mOffsetLimit;
            private double mOffsetStep;
            private Item mUnder;

            public AtomDragger(CutSeqTable table) : base(table.mScroll)
            {
                mTable = table;
                mScroll = table.mScroll;
                mOffsetLimit = mScroll.ExtentHeight - mScroll.ViewportHeight;
                // The auto-scroll step is 1% of the extent, clamped to 10..100: 3000 gives 30, 500
                // gives 10 and 20000 gives 100.
                mOffsetStep = Math.Max(10, Math.Min(100, mScroll.ExtentHeight * 0.01));
            }
            protected override void Action(EAct act)
            {
                switch (act)
                {
                    case EAct._Prepare: mUnder = null; break;
                    case EAct._Move: MoveTo(); break;
                    case EAct._Release:
                        Release();
                        CleanupOnFinish();
                        break;
                    case EAct._Abort:
                        CleanupOnFinish();
                        break;
                }
            }
            /// <summary>
            /// Above or below the viewer, the pointer scrolls one step and skips hit testing.
            /// Inside, the upper half of a row targets the position before its first atom and the
            /// lower half the position after its last. The line is drawn only if the manager allows
            /// the move, else there is no target.
            /// </summary>
            private void MoveTo()
            {
                if (mOffsetLimit > 0.000001)
                {
                    if (Pt.Y < 0 && mScroll.VerticalOffset > 0)
                    {
                        mScroll.ScrollToVerticalOffset(Math.Max(mScroll.VerticalOffset - mOffsetStep, 0));
                        return;
                    }
                    else if (Pt.Y > mScroll.ActualHeight && mScroll.VerticalOffset < mOffsetLimit)
                    {
                        mScroll.ScrollToVerticalOffset(Math.Min(mOffsetLimit, mScroll.VerticalOffset + mOffsetStep));
                        return;
                    }
                }
                var under = mTable.GetItemUnder(Pt);

                if (mUnder != null)
                    mUnder.BorderThickness = new Thickness(0);
                mUnder = under;
                if (mUnder != null)
                {
                    //position test
                    int to = Mouse.GetPosition(mUnder).Y < mUnder.ActualHeight / 2 ? mUnder.StartIndex : mUnder.EndIndex + 1;
                    // The frame is taken from the first atom of the row under the pointer.
                    var nbrs = mTable.mSeq.CanMoveSelection(mTable.mSeq[mUnder.StartIndex].NFrame, to);
                    if (!nbrs.IsBlank())
                    {
                        if (Mouse.GetPosition(mUnder).Y < mUnder.ActualHeight / 2)
                            mUnder.BorderThickness = new Thickness(0, 1, 0, 0);
                        else
                            mUnder.BorderThickness = new Thickness(0, 0, 0, 1);
                    }
                    else mUnder = null;
                }
            }
            /// <summary>
            /// Repeats the target test at drop time. When the manager offers several actions, the
            /// user picks one, and a negative pick cancels. If the pick is a new frame, the frame
            /// number is passed; otherwise -1.
            /// </summary>
            private void Release()
            {
                if (mUnder != null)
                {
                    var atom = mTable.mSeq[mUnder.StartIndex];
                    short frame = atom.NFrame;
                    int to = Mouse.GetPosition(mUnder).Y < mUnder.ActualHeight / 2 ? mUnder.StartIndex : mUnder.EndIndex + 1;
                    var nbrs = mTable.mSeq.CanMoveSelection(frame, to);
                    if (!nbrs.IsBlank())
                    {
                        int idx = 0;
                        if (nbrs.Length > 1)
                        {
                            idx = UI.PickOne(nbrs.Select(a => a.XL()), 0, true);
                        }
                        if (idx >= 0)
                        {
                            // CurrentAtom is reset before the move and, on success, set to the
                            // last selected row's first atom.
                            mTable.VM.CurrentAtom = 0;
                            if (!mTable.MoveSelectionTo(to, mTable.InterlockOn, nbrs[idx] == IStepCollection.CutSeqManager.EFrameAction.CreateNewFrame ? frame : (short)-1).IsEmpty)
                                mTable.VM.CurrentAtom = mTable.Selection[mTable.Selection.Count - 1].StartIndex;
                        }
                    }
                }
            }
            /// <summary>
            /// Removes the drop marker on both release and abort.
            /// </summary>
            private void CleanupOnFinish()
            {
                if (mUnder != null)
                    mUnder.BorderThickness = new Thickness(0);
            }
        }
        /// <summary>
        /// Virtualizing stack. mItems holds every row in display order, but Children holds only the
        /// rows in view, between a top and a bottom spacer rectangle. The extent therefore equals
        /// the full list height, and every scroll change refills it.
        /// </summary>
        private class DynamicStack : StackPanel
        {
            private ScrollViewer mScroll;
            private List<Item> mItems;
            public DynamicStack(ScrollViewer scroll)
            {
                mScroll = scroll;
                mItems = new List<Item>();
                mScroll.ScrollChanged += (a, b) => Refresh();
            }
            public IEnumerable<Item> Items => mItems;
            public void AddChild(Item item) => mItems.Add(item);
            /// <summary>
            /// Expands all ancestors first so the row is visible. After the increment, y is the
            /// row's bottom edge. Above the view, the row's top is scrolled to; below it, the row's
            /// bottom is aligned with the view's bottom. Example: a row ending at 198 with offset
            /// 300 scrolls to 180.
            /// </summary>
            public void BringIntoView(Item item)
            {
                for (var up = item.LevelUp; up != null; up = up.LevelUp)
                    up.Expanded = true;
                double y = 0;
                for (int i = 0, iEnd = mItems.Count; i < iEnd; ++i)
                {
                    var test = mItems[i];
                    if (test.Visibility != Visibility.Collapsed)
                        y += ItemHeight;
                    if (test == item)
                    {
                        if (y < mScroll.VerticalOffset)
                            mScroll.ScrollToVerticalOffset(y - ItemHeight);
                        else if (y > mScroll.VerticalOffset + mScroll.Height - ItemHeight)
                            mScroll.ScrollToVerticalOffset(y - mScroll.Height + ItemHeight);
                        else Refresh();
                        return;
                    }
                }
            }
            public void ClearChildren() => mItems.Clear();
            /// <summary>
            /// Clamps the offset to the scrollable range and rounds it to whole rows; an offset of
            /// 100 becomes 6 rows, that is 108.
            /// </summary>
            private double ScrollOffset =>
                Math.Round(Math.Min(Math.Max(0, mScroll.ExtentHeight - mScroll.Height), mScroll.VerticalOffset) / ItemHeight) * ItemHeight;
            public void Refresh()
            {
                double offset = ScrollOffset;

                Children.Clear();
                Children.Add(new System.Windows.Shapes.Rectangle { Height = offset });

                // The window starts 5 units above the offset so the row whose top lies exactly on
                // the offset passes the strict y > from test.
                double from = offset - 5, to = from + mScroll.Height;
                double y = 0, bottomOfLastVisibeItem = -1;

                for (int i = 0, iEnd = mItems.Count; i < iEnd; ++i)
                {
                    var test = mItems[i];
                    if (test.Visibility != Visibility.Collapsed)
                    {
                        if (y > from && y < to)
                            Children.Add(test);
                        y += ItemHeight;
                    }
                    // Marks the first row bottom that passes the window end; everything from there
                    // down becomes one spacer. Example: 100 rows (1800 total), height 400 and
                    // offset 0 add the rows with tops 0 to 378, 22 rows. The bottom mark is 396,
                    // so the spacer is 1404 and the total stays 1800.
                    if (y > to + 0.01 && bottomOfLastVisibeItem == -1)
                        bottomOfLastVisibeItem = y;
                }
                if (bottomOfLastVisibeItem != -1)
                    Children.Add(new System.Windows.Shapes.Rectangle { Height = y - bottomOfLastVisibeItem });
            }
        }
        /// <summary>
        /// Edits the waypoints of the traverses into and out of the selected atoms. Moving near a
        /// traverse line arms a drag, and dragging and releasing inserts a point. Clicking near an
        /// existing waypoint removes it. Hit state is stored by the move handling and cleared by
        /// Flush after each edit.
        /// </summary>
        private class WaypointsWidget : VModel, IWidget
        {
            private CutSeqTable mTable;
            private CutAtom mAtom;
            private List<Point2f> mWayPts;
            private Point2 mPtCurrent;
            private Point2 mPtTraverseStart;
            private Point2 mPtTraverseEnd;
            private bool miDraggablePt;
            private bool miDragging;
            private bool miWayPtAddedOnTraverse;
            private string mPromptText;
            private int mnRemovableWayPtIdx = -1;

            public WaypointsWidget(CutSeqTable table) : base(null) {
                mTable = table;
            }
            public void Attach()
            {
                GLMouse.Register(OnMouse, EMouse._Move | EMouse._LDown | EMouse._LClick | EMouse._LDrag | EMouse._LUp);
                KeyNotify.Listen(KeyNotify.EClient.Cmds, KeyWatch);
                MiscActors.Add(this);
            }

            public void Detach()
            {
                GLMouse.Unregister(OnMouse);
                KeyNotify.StopListening(KeyWatch);
                MiscActors.Remove(this);
            }
            private bool KeyWatch(Key key)
            {
                if (key == Key.Escape && miDragging)
                {
                    Flush();
                    Redraw();
                    return true;
                }
                return false;
            }
            private void OnMouse(EMouse em)
            {
                // With nothing selected the widget ignores the mouse and leaves events unhandled.
                if (!mTable.HasSelection)
                    return;
                mPtCurrent = GLMouse.Pos2D;

                switch (em)
                {
                    case EMouse._LDown:
                        // Every left press is marked handled; a drag starts only if the last move
                        // found a traverse line.
                        miDragging = miDraggablePt;
                        GLMouse.Handled = true;
                        break;
                    case EMouse._LDrag:
                        if (miDragging)
                        {
                            Redraw();
                            GLMouse.Handled = true;
                        }
                        break;
                    case EMouse._Move:
                        mPromptText = null;
                        miDraggablePt = false;
                        // The waypoint test runs first and uses the list stored by the last
                        // traverse-line hit, so a waypoint becomes removable once the pointer has
                        // passed near that atom's traverse.
                        if (IsNearToWaypoint())
                        {
                            mPromptText = 2583.XL();
                            Redraw();
                            break;
                        }

                        if (IsNearToTraverseLine(mPtCurrent))
                        {
                            mPromptText = 2582.XL();
                            miDraggablePt = true;
                        }
                        Redraw();
                        break;
                    case EMouse._LUp:
                        if (miDragging)
                        {
                            if (mWayPts == null)
                                mWayPts = new List<Point2f>();

                            Point2f pt = (Point2f)mPtTraverseStart;
                            // The new point goes right after the segment's start point. If the
                            // start is the atom's end, which is not in the list, IndexOf gives -1
                            // and it goes first. Example: with [p1, p2] and segment p1 to p2, it
                            // is inserted at index 1.
                            mWayPts.Insert(mWayPts.IndexOf(pt) + 1, (Point2f)mPtCurrent);
                            // Records whether the release lay on the original segment, so the
                            // click that follows the release is swallowed.
                            miWayPtAddedOnTraverse = mPtCurrent.DistToLineSeg(mPtTraverseStart, mPtTraverseEnd).IsZero(FX.PickBoxF);

                            SetWaypoints();
                            Undo.Mark(6480.XL());  //add waypoint
                            GLMouse.Handled = true;
                        }
                        break;
                    case EMouse._LClick:
                        if (mnRemovableWayPtIdx != -1)
                        {
                            mWayPts.RemoveAt(mnRemovableWayPtIdx);
                            SetWaypoints();
                            GLMouse.Handled = true;
                        }
                        else
                        {
                            // Swallows only the click that ends a drop on the traverse and then
                            // clears the flag.
                            GLMouse.Handled = miWayPtAddedOnTraverse;
                            miWayPtAddedOnTraverse = false;
                        }
                        break;
                }
            }
            private void Flush()
            {
                miDraggablePt = miDragging = false;
                mPromptText = null;
                mPtCurrent = mPtTraverseStart = mPtTraverseEnd = Point2.Nil;
                mnRemovableWayPtIdx = -1;
                mAtom = null;
                mWayPts = null;
            }

            /// <summary>
            /// For each selected atom, tests the traverse from the previous atom into it and from
            /// it to the next one, skipping traverses whose target suppresses its approach. Each
            /// traverse runs from a.End through a's waypoints to b.Start. The first hit stores the
            /// segment and the atom a, which owns those waypoints.
            /// </summary>
            private bool IsNearToTraverseLine(Point2 pt)
            {
                bool IsNearToLine(Point2 a, Point2 q, CutAtom atom)
                {
                    if (pt.DistToLineSeg(a, q).IsZero(FX.PickBoxF))
                    {
                        mPtTraverseStart = a;
                        mPtTraverseEnd = q;
                        mAtom = atom;
                        mWayPts = mAtom.Waypoints?.ToList();
                        return true;
                    }
                    return false;
                }
                var atomItems = mTable.Atoms;
                foreach (var select in mTable.SelectedAtoms)
                {
                    int index = select.Index;
                    var atom = atomItems[index].Atom;
                    var nextAtom = index != atomItems.Count - 1 ? atomItems[index + 1].Atom : null;
                    var prevAtom = index == 0 ? null : atomItems[index - 1].Atom;
                    for (int going = 0; going < 2; ++going)
                    {
                        var a = going == 0 ? prevAtom : atom;
                        var b = going == 0 ? atom : nextAtom;
                        if (a != null && b != null && !b.SuppressApproach)
                        {
                            if (a.Waypoints == null)
                            {
                                if (IsNearToLine(a.End, b.Start, a))
                                    return true;
                            }
                            else
                            {
                                int nWayPts = a.Waypoints.Length;
                                var pta = a.End;
                                for (int i = 0; i <= nWayPts; ++i)
                                {
                                    var ptb = i == nWayPts ? b.Start : (Point2)a.Waypoints[i];
                                    if (IsNearToLine(pta, ptb, a))
                                        return true;
                                    pta = ptb;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            private bool IsNearToWaypoint()
            {
                if (mWayPts == null)
                    return false;
                // Uses a tolerance 1.5 times the pick box, larger than the line test, so a point
                // near a waypoint is treated as a removal.
                mnRemovableWayPtIdx = mWayPts.IndexOf(wPt => mPtCurrent.DistTo(wPt).IsZero(FX.PickBoxF * 1.5));
                if (mnRemovableWayPtIdx != -1)
                    return true;
                return false;
            }
            /// <summary>
            /// Writes the edited list back; an empty list becomes null. With interlock, each
            /// matching atom gets the points mapped from this atom's frame into its own through
            /// InvXfm and then its Xfm. This atom is set last, then the traverse lines are redrawn
            /// and the widget state flushed.
            /// </summary>
            private void SetWaypoints()
            {
                var seq = mTable.mSeq;
                if (mTable.InterlockOn)
                {
                    foreach (int index in seq.GetIdenticalRoutingSituations(mAtom))
                        seq[index].Waypoints = mWayPts.IsBlank() ? null : mWayPts.Select(a => a * mAtom.InvXfm * seq[index].Xfm).ToArray();
                }
                mAtom.Waypoints = mWayPts.IsBlank() ? null : mWayPts.ToArray();
                mTable.VM.RedrawTraverseLines();
                Flush();
            }

            /// <summary>
            /// While dragging, draws a rubber band from the segment start through the pointer to
            /// its end, restoring the color afterwards. Otherwise, when there is a prompt, it marks
            /// the point: a red cross on a removable waypoint or a green plus snapped onto the
            /// segment.
            /// </summary>
            public override void Draw()
            {
                if (miDragging)
                {
                    var prevClr = Lux.Color;
                    Lux.Color = Color32.Blue;
                    Lux.Draw(EDraw.Shape, new[] { mPtTraverseStart, mPtCurrent, mPtTraverseEnd });
                    Lux.Color = prevClr;
                    return;
                }
                else if (mPromptText != null)
                {
                    Lux.Layer = ELayer.Overlay;

                    Point2 ptToDisplay;
                    if (mnRemovableWayPtIdx != -1)
                    {
                        ptToDisplay = (Point2)mWayPts[mnRemovableWayPtIdx];
                        Lux.Color = Color32.Red;
                    }
                    else
                    {
                        ptToDisplay = mPtCurrent.SnapToLineSeg(mPtTraverseStart, mPtTraverseEnd);
                        Lux.Color = Color32.DarkGreen;
                    }
                    // Axes come from radial moves at 0 and 90 degrees, and the 2-pixel marker size
                    // is converted to mm.
                    Lux.DrawMarker(
                        mnRemovableWayPtIdx != -1 ? EMarker2D.Cross : EMarker2D.Plus,
                        new CoordSystem(ptToDisplay.ToPoint3(), ptToDisplay.RadialMove(1, 0).ToPoint3(), ptToDisplay.RadialMove(1, System.Math.PI * 0.5).ToPoint3()),
                        2 / Lux.UIScene.PixelsPerMM, false);

                    double textHeight = 15, pixPerMM = Lux.UIScene.PixelsPerMM;
                    // Rough text size in mm, used to shift the label left and down; a 20-character
                    // prompt is 78 divided by pixels per mm wide.
                    double w = (mPromptText.Length * textHeight * 0.25 + 3) / pixPerMM;
                    double h = (textHeight * 0.4 + 3) / pixPerMM;

                    Lux.DrawBillboardText(mPromptText, ptToDisplay.Move(-w, -h), (float)textHeight);
                }
            }
        }
        /// <summary>
        /// Interactive sequencing. Alt+click starts a freehand path; while moving, points are added
        /// once farther than the pick box from the last one. Another click or a double-click with
        /// at least two points recomputes the sequence along the path. A plain click selects the
        /// nearest labelled atom's group, and Ctrl also moves it right after the previous
        /// selection.
        /// </summary>
        private class InteractiveSeqWidget : VModel, IWidget
        {
            private CutSeqTable mTable;
            private List<Point2> mFreeHandPath;
            private PropMemo mVMPropMemo;

            public InteractiveSeqWidget(CutSeqTable table) : base(null) {
                mTable = table;
            }
            public void Attach()
            {
                GLMouse.Register(OnMouse, EMouse._Move | EMouse._LDown | EMouse._LClick | EMouse._LDoubleClick);
                KeyNotify.Listen(KeyNotify.EClient.Cmds, KeyWatch);
                MiscActors.Add(this);
            }

            public void Detach()
            {
                ExitFreehand();
                GLMouse.Unregister(OnMouse);
                KeyNotify.StopListening(KeyWatch);
                MiscActors.Remove(this);
            }
            public override void Draw()
            {
                if (mFreeHandPath != null && mFreeHandPath.Count > 1)
                {
                    Lux.Layer = ELayer.Preview;
                    Lux.Draw(EDraw.Shape, mFreeHandPath);
                }
            }
            /// <summary>
            /// Starts a new path at the pointer, dropping any previous one. The VM's interactive
            /// aids are turned off, with a memo of the property kept until ExitFreehand disposes
            /// it.
            /// </summary>
            private void EnterFreehand()
            {
                ExitFreehand();
                mFreeHandPath = new List<Point2>(10) { GLMouse.Pos2D };
                mVMPropMemo = new PropMemo(mTable.VM, nameof(CutSeqVM.DrawInteractiveSeqAids));
                mTable.VM.DrawInteractiveSeqAids = false;
            }
            /// <summary>
            /// Does nothing when no path is active.
            /// </summary>
            private void ExitFreehand()
            {
                if (mFreeHandPath != null)
                {
                    mVMPropMemo.Dispose();
                    mFreeHandPath = null;
                    mVMPropMemo = null;
                    Redraw();
                }
            }
            private bool KeyWatch(Key key)
            {
                if (key == Key.Escape && mFreeHandPath != null)
                {
                    ExitFreehand();
                    Redraw();
                    return true;
                }
                return false;
            }
            private void OnMouse(EMouse em)
            {
                if (em == EMouse._LClick)
                {
                    var worldPt = GLMouse.Pos2D;

                    if (UI.AltPressed)
                        EnterFreehand();
                    else
                    if (mFreeHandPath != null && mFreeHandPath.Count > 1)
                    {
                        // The path is copied into a Pline before ExitFreehand clears the point
                        // list.
                        var path = new Pline(mFreeHandPath);
                        ExitFreehand();
                        CutNavigator.Refresh(() =>
                        {
                            mTable.mTech.RecomputeSeqWithPath(path);
                        });
                    }
                    else
                    {
                        // Only labelled atoms are candidates: the first atom of each part in
                        // grouped mode, or every atom in flat mode. Distance is measured to each
                        // atom's label point placed by its Xfm.
                        CutAtomItem nearest = null;
                        double min = double.MaxValue;
                        foreach (var item in mTable.mAtomItems)
                        {
                            if (!item.Atom.Label.IsBlank())
                            {
                                double dd = worldPt.DistTo(item.Atom.Step.LabelPoint * item.Atom.Xfm);
                                if (dd < min)
                                {
                                    nearest = item;
                                    min = dd;
                                }
                            }
                        }
                        if (min < FX.PickBoxF)
                        {
                            // The selected row reaching furthest down is captured before the
                            // selection is replaced, so Ctrl can insert after it.
                            var last = mTable.SelectedAtoms.Any() ? mTable.SelectedAtoms.MaxBy(a => a.EndIndex) : null;

                            mTable.ClearSelection();
                            // The clicked atom's parent group is selected when it has one, so a
                            // click picks the whole part.
                            var item = nearest.LevelUp ?? (Item)nearest;
                            item.IsSelected = true;
                            mTable.SelectionAnchor = item;
                            mTable.UpdateHubSelection();

                            if (BA.CtrlPressed)
                            {
                                if (last == null)
                                {
                                    // With no earlier selection, Ctrl moves the pick to position 0
                                    // in frame 0 if the manager allows it.
                                    if (!mTable.mSeq.CanMoveSelection(0, 0).IsBlank())
                                        mTable.MoveSelectionTo(0, mTable.InterlockOn, -1);
                                }
                                else if (!mTable.mSeq.CanMoveSelection(last.Atom.NFrame, (short)(last.EndIndex + 1)).IsBlank())
                                    mTable.MoveSelectionTo(last.EndIndex + 1, mTable.InterlockOn, -1);
                            }
                        }
                    }
                }
                else if (em == EMouse._Move)
                {
                    if (mFreeHandPath != null)
                    {
                        var worldPt = GLMouse.Pos2D;
                        var last = mFreeHandPath[mFreeHandPath.Count - 1];
                        if (worldPt.DistTo(last) > FX.PickBoxF)
                        {
                            mFreeHandPath.Add(worldPt);
                            Redraw();
                        }
                    }
                }
                else if (em == EMouse._LDoubleClick)
                {
                    if (mFreeHandPath != null && mFreeHandPath.Count > 1)
                    {
                        var path = new Pline(mFreeHandPath);
                        ExitFreehand();
                        CutNavigator.Refresh(() =>
                        {
                            mTable.mTech.RecomputeSeqWithPath(path);
                        });
                    }
                }
                // Every event the widget registered for is marked handled, even when nothing was
                // done.
                GLMouse.Handled = true;
            }
        }

        /// <summary>
        /// Contract for 3D-view widgets: Attach once after construction and Detach before the
        /// widget is replaced or the table is detached.
        /// </summary>
        private interface IWidget
        {
            void Attach();
            void Detach();
        }
    }
}
