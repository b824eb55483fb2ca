/*
 * Shows a horizontal strip of numbered boxes, labelled 1 to n, and keeps one selected cell plus a
 * severity per cell that sets each box's colour. Setting Cells or VSplits rebuilds every box, icon
 * image and severity slot from scratch. Changes to selection, severity or BottomBorder only
 * repaint the existing boxes. Clicks and drags are routed through LongClick to OnSelectCell or
 * OnDragCell, and both fire SelectedCell to handlers registered with PWatch. Tooltip content is
 * built per cell by MakeTooltip when a tooltip opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Flux
{
  public class NavigateNumbers : UserControl
  {
    /// <summary>
    /// -1 means no selection; the SelectedCell setter rejects negative values, so once a cell is
    /// selected the property cannot return to -1.
    /// </summary>
    int mSelectedCell = -1;
    int mCells;
    int mPrevSelectedCell;
    bool mBottomBorder = true;
    double mcxBox;
    StackPanel mPanel = new StackPanel{Orientation=Orientation.Horizontal};
    List<Border> mBoxes = new List<Border>();
    List<Image> mIcons = new List<Image>();
    List<int> mSeverity = new List<int>();
    int[] mVSplits;

    public Func<int, object> MakeTooltip;
    public Action            CellDragger;
    PropChangedHandler mPCHandler;

    /// <summary>
    /// mVSplits must be assigned before Cells, because the Cells setter calls Rebuild, which reads
    /// mVSplits. With nCells of 0, mCells is already 0, so Rebuild never runs and the panel stays
    /// empty.
    /// </summary>
    public NavigateNumbers(int nCells, int[] vsplit)
    {
      Content = mPanel;
      mVSplits      = vsplit ?? BA.NoInts;
      Cells         = nCells;
    }

    public List<Border> Boxes  => mBoxes;
    public int          Cells
    {
      get { return mCells; }
      set { if (mCells!=value) { mCells = value; Rebuild(); } }
    }
    public int          SelectedCell
    {
      get { return mSelectedCell; }
      set {
        // Out-of-range and unchanged values are dropped without a repaint; for example, with 5
        // cells, setting 5 does nothing.
        if (value<0 || value>=mCells || value == mSelectedCell)
          return;
        mSelectedCell = value;
        Repaint();
      }
    }
    public int          PrevSelectedCell
    {
      get { return mPrevSelectedCell; }
      set { mPrevSelectedCell = value; }
    }
    public bool         BottomBorder
    {
      get { return mBottomBorder; }
      set { if (mBottomBorder!=value) { mBottomBorder = value; Repaint(); } }
    }
    public double       DXBox       => mcxBox;

    public int[]        VSplits
    {
      // Rebuilds even when given the same array, which resets all severities to 0 and drops any
      // icons set through SetIcon.
      set { mVSplits = value; Rebuild(); }
    }

    public void SetIcon(int n, BitmapSource src)
    {
      // Out-of-range indices are ignored; a null src clears the image but keeps its previous 12x12
      // size.
      if (n>=0 && n<mIcons.Count)
      {
        var image    = mIcons[n];
        image.Source = src;
        if (src != null)
        {
          image.Width  = 12;
          image.Height = 12;
        }
      }
    }

    public void SetSeverity(int n, int severity)
    {
      if (n<0 || n>=mCells)
        return;
      if (mSeverity[n]!=severity)
      {
        mSeverity[n] = severity;
        Repaint();
      }
    }

    void Rebuild()
    {
      // Box width comes from the measured width of a two-digit label, rounded, plus 6, with 40 as
      // the minimum: a measured 14.4 gives 14 + 6 = 20, so 40 is used.
      var sz = UI.MakeTextBlock("99").Measure();
      var cx = mcxBox = Math.Max(sz.Width.Round(0)+6, 40);
      mBoxes.Clear();
      mIcons.Clear();
      mPanel.Children.Clear();
      mSeverity.Clear();
      var vsplitBrush = new SolidColorBrush(Color.FromRgb(51,51,51));
      for(int i=0; i<mCells; i++)
      {
        // Every box after the first is 1 wider and gets a -1 left margin, so neighbouring 1-pixel
        // side borders overlap and each cell still advances by cx.
        var box = new Border()
        {
          Width            = cx + (i!=0 ? 1 : 0),
          Height           = sz.Height + 3,
          BorderThickness  = Geo.Thk(1,0,1,0),
          Tag              = i,
          ToolTip          = "",
        };
        box.ToolTipOpening += OnCellTooltip;
        box.SetMargin(i!=0 ? -1 : 0, 0, 0, 0);
        var tb     = UI.MakeTextBlock((i+1).ToString()).Set(HorizontalAlignment.Center).Set(VerticalAlignment.Top);
        var canvas = new Canvas();
        canvas.Add(tb, (box.Width-tb.Measure().Width)/2-1, 0);

        var image    = new Image() { Stretch = Stretch.None };
        mIcons.Add(image);
        // Puts the icon in the bottom-right corner, which leaves room for the 12x12 size applied
        // by SetIcon.
        canvas.Add(image, box.Width-14, box.Height-13);
        // An index listed in VSplits gets a 2-pixel dark bar near its right edge, separating it
        // from the next cell.
        if (mVSplits.Contains(i))
        {
          var vsplit = new Border()
          {
            Width      = 2,
            Height     = box.Height-1,
            Background = vsplitBrush,
          };
          canvas.Add(vsplit, box.Width-3.5, 0);
        }

        box.Child      = canvas;
        new LongClick(box, OnDragCell, OnSelectCell, false);
        mBoxes.Add(box);
        mPanel.Children.Add(box);
        // mSeverity stays index-aligned with mBoxes, because Repaint reads both by the same index.
        mSeverity.Add(0);
      }
      Repaint();
    }

    void Repaint()
    {
      var thk = Geo.Thk(1,0,1,mBottomBorder?1:0);
      for(int i=0; i<mBoxes.Count; i++)
      {
        var box = mBoxes[i];
        box.BorderThickness = thk;
        // Severity 1 selects the warning brushes and 2 the error brushes; any other value is
        // treated like 0.
        box.Background      = mSeverity[i]==1 ? (i==mSelectedCell ? FBrush.WarnCellSelected  : FBrush.WarnCell) :
                               mSeverity[i]==2 ? (i==mSelectedCell ? FBrush.ErrorCellSelected : FBrush.ErrorCell) :
                               (i==mSelectedCell ? FBrush.CellSelected : Brushes.Transparent);
        // Only the selected box gets a visible border, so BottomBorder affects only that box.
        box.BorderBrush     = i==mSelectedCell ? FBrush.CellBorder : Brushes.Transparent;
      }
    }

    void OnSelectCell(object sender)
    {
      var cell      = (int)((Border)sender).Tag;
      // The previous selection is captured before the change. The event fires even when the same
      // cell is clicked again, because the setter ignores the repeat.
      PrevSelectedCell = SelectedCell;
      SelectedCell = cell;
      PFire(EProp.SelectedCell);
    }

    protected virtual void OnDragCell(object sender)
    {
      // With no CellDragger, a drag does nothing, not even select the cell.
      if (CellDragger != null)
      {
        var cell      = (int)((Border)sender).Tag;
        PrevSelectedCell = SelectedCell;
        SelectedCell = cell;
        PFire(EProp.SelectedCell);
        BHub.Selection = null;
        CellDragger();
      }
    }

    void OnCellTooltip(object sender, ToolTipEventArgs e)
    {
      var bord = (Border)sender;
      var cell = (int)bord.Tag;
      if (MakeTooltip == null)
      {
        // A box starts with an empty-string tooltip so this opening event fires; with no
        // MakeTooltip, the tooltip is removed.
        bord.ToolTip = null;
        return;
      }
      bord.ToolTip = MakeTooltip(cell);
    }

    public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
      BA.PWatch(ref mPCHandler, handler, file, line);
    }
    public void PUnwatch(PropChangedHandler handler)
    {
      BA.PUnwatch(ref mPCHandler, handler);
    }
    public void PFire(EProp prop)
    {
      mPCHandler.Fire(this, prop);
    }
  }
}
