/*
 * Editable three-column grid over a list of LayerUse entries: name, colour, and how the layer is
 * used. Edits write straight into the list passed in, or into a new empty one when it is null.
 * Adding and deleting rows re-render with a row selected and raise the modified event.
 */
#region

#region

using System;
using System.Collections.Generic;
using System.Windows.Media;

#endregion

#endregion

namespace Flux
{
  public sealed class LayerUseTable : FTable
  {
    public LayerUseTable(List<LayerUse> list)
    {
      mUse = list ?? [];
      Render(-1);
    }

    public List<LayerUse> Use => mUse;

    readonly List<LayerUse> mUse;

    public void AddNewUse()
    {
      mUse.Add(new LayerUse {Name = "", Use = Layer2.EUse.Ignore});
      Render(mUse.Count - 1);
      RaiseModifiedEvent();
    }

    public void DeleteUse()
    {
      var i = Row;
      // Does nothing without a valid current row; after deleting the last row the selection moves
      // to the new last row, or -1 when the list is now empty.
      if (i < 0 || i >= mUse.Count) return;
      mUse.RemoveAt(i);
      if (i >= mUse.Count)
        i = mUse.Count - 1;
      Render(i);
      RaiseModifiedEvent();
    }

    protected override object[] ColTooltip =>
    [
      null,
      9047.XL(),
      null
    ];

    protected override string[] ColName =>
    [
      6315.XL(),
      9046.XL(),
      6316.XL()
    ];

    protected override EType[] ColType =>
    [
      EType.Text,
      EType.Text,
      EType.Enumeration
    ];

    protected override double[] ColWidth =>
    [
      6,
      4,
      5
    ];

    protected override int Rows => mUse.Count;

    protected override object Get(int row, int col)
    {
      var l = mUse[row];
      return col switch
      {
        0 => l.Name ?? "",
        1 => l.Color,
        2 => l.Use,
        _ => ""
      };
    }

    protected override Brush GetBackground(int row, int col)
    {
      // The colour column is painted with the row's own colour.
      if (col != 1) return base.GetBackground(row, col);
      var l = mUse[row];
      return l.Color.ToBrush();
    }

    protected override bool Set(int row, int col, object value)
    {
      var l = mUse[row];
      switch (col)
      {
        case 0:
          l.Name = value?.ToString();
          break;
        case 1:
          // Text that fails to parse as a colour is ignored and the old colour kept.
          try
          {
            l.Color = new Color32(value.ToString());
          }
          catch {}
          break;
        case 2:
          l.Use = (Layer2.EUse) value;
          break;
      }
      // l is written back into the list, so the edit is kept even when l is a copy.
      mUse[row] = l;
      return true;
    }
  }
}
