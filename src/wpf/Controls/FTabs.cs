/*
 * Shows a row of clickable text tabs, one per choice item, with the tab at the given index drawn
 * raised and the rest drawn flat. Clicking a tab's text sets Index, which raises IndexChanged when
 * BA.Set returns true.
 */
namespace Flux.Controls;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;



public sealed class FTabs : DockPanel
{
  readonly GChoiceItem[] mItems;

  public
  FTabs(IList<GChoiceItem> items, int index)
  {
    // Set before Rebuild, which reads mIndex to pick the raised tab; an index outside the items
    // leaves every tab flat.
    mIndex = index;
    mItems = items.ToArray();
    SnapsToDevicePixels = true;
    Rebuild();
  }

  void
  Rebuild()
  {
    Children.Clear();

    for(int index = 0; index < mItems.Length; ++index)
    {
      var it = mItems[index];
      var t = new TextBlock{HorizontalAlignment=HorizontalAlignment.Center, VerticalAlignment=VerticalAlignment.Center, Text=it.Text, Tag=index};
      // Reading Tag gives each handler its own tab's position, since all closures would share the
      // one loop variable.
      t.MouseDown += (s, _) => Index = (int)((TextBlock)s).Tag;

      var b = new Border{Child=t, BorderBrush=Brushes.Gray, ToolTip=it.Tooltip, Margin=new(0, 0, 0, 2)};
      // The selected tab has no bottom border, so it opens into the row, while the others draw
      // only a bottom line.
      if(index == mIndex)
      {
        t.Padding = new(4, 0, 4, 2);
        t.Background = FBrush.CtrlBgrd;

        b.BorderThickness = new(2, 2, 2, 0);
        b.CornerRadius = new(2, 2, 0, 0);
      }
      else
      {
        t.Background = Brushes.Transparent;
        t.Padding = new(4, 2, 4, 0);
        
        b.BorderThickness = new(0, 0, 0, 2);
      }

      this.Add(b, Dock.Left);
    }

    // A border added last, after the tabs, that carries the bottom line past them.
    var tab = new Border{BorderBrush=Brushes.Gray, HorizontalAlignment=HorizontalAlignment.Stretch, BorderThickness=new(0, 0, 0, 2), Margin=new(0,0,0,2)};
    this.Add(tab);
  }

  //★ ...Index
  int mIndex;
  public int
  Index
  {
    private set
    {
      if(BA.Set(ref mIndex, value))
        IndexChanged?.Invoke(this, EventArgs.Empty);
    }
    get => mIndex;
  }
  public event EventHandler<EventArgs>? IndexChanged;
}
