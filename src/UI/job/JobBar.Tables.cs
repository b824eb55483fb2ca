/*
 * Two grid tables that edit a nest job's sheets and parts in place. Both derive from FTable and
 * supply column names, types, widths and tooltips plus per-cell Get and Set. Set parses the typed
 * text, writes it straight into the NestSheet or NestPart, and returns false to reject the edit.
 * Lengths are shown multiplied by UI.UnitScale and stored divided by it. Each table renders fully
 * only on its first Prepare or after the display unit changes. PartsTable keeps its own reordered
 * Parts array, so its row numbers index that array rather than Job.Parts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Flux
{
   public partial class JobBar
   {
      /// <summary>
      /// One row per entry of Job.Sheets, in list order. Edits to size, grain or margin call the
      /// callback given at construction.
      /// </summary>
      private class SheetsTable: FTable
      {
         public readonly NestJob Job;
         /// <summary>
         /// Invoked after a size, grain or margin change; quantity and priority edits do not call
         /// it.
         /// </summary>
         private readonly Action OnSheetChangedCallback;
         /// <summary>
         /// Together with mPrevUnit, lets Prepare skip a full render when the table was already
         /// drawn in the current unit.
         /// </summary>
         private bool mRendered = false;
         private EUnit mPrevUnit;

         /// <summary>
         /// Five columns. The index order here must match the col cases in Get and Set and the
         /// entries of the other column arrays.
         /// </summary>
         protected override string[] ColName
         { 
            get { return [ "XL6222".XL(), "XL6223".XL(), "XL6224".XL(), "XL6225".XL(), "XL6226".XL()]; }
         }
         protected override EType[] ColType
         {
            get { return [ EType.Text, EType.Text, EType.Text, EType.Enumeration, EType.Text]; }
         }
         protected override double[] ColWidth
         {
            get { return [ 180, 90, 90, 120, 180]; }
         }
         protected override object[] ColTooltip
         {
            // A null entry means that column has no tooltip.
            get { return [ "XL6236".XL(), null, "XL6237".XL(), null, null]; }
         }
         protected override int Rows
         {
            get { return Job.Sheets.Count; }
         }
         
         public SheetsTable(NestJob job, Action onSheetChangedCallback)
         {
            Job = job;
            OnSheetChangedCallback = onSheetChangedCallback;
         }
         
         protected override object Get(int row, int col)
         {
            // Size and margin are scaled to display units and formatted to UI.UnitPrecision. The
            // other values are returned raw for the cell type to present; unknown columns get an
            // empty string.
            NestSheet sheet = Job.Sheets[row];
            return col switch
            {
               0 => (sheet.Size * UI.UnitScale).ToS(UI.UnitPrecision),
               1 => sheet.Qty,
               2 => sheet.Priority,
               3 => sheet.Grain,
               4 => (sheet.Margin * UI.UnitScale).ToS(UI.UnitPrecision),
               _ => ""
            };
         }

         /// <summary>
         /// The size cell is disabled once a sheet has contours; every other cell stays editable.
         /// </summary>
         protected override bool GetEnableState(int row, int col)
         {
            return col switch
            {
               0 => !Job.Sheets[row].HasContours,
               _ => true
            };
         }

         protected override bool Set(int row, int col, object value)
         {
            var sheet = Job.Sheets[row];
            switch(col)
            {
               case 0:
                  // Size text is lower-cased and split on 'x'. Each piece is parsed and divided by
                  // UnitScale into stored units. Example: '2500x1250' with UnitScale 1 stores 2500
                  // by 1250.
                  var vals = value.ToString().ToLowerInvariant().Split('x').Select(a => a.ToDouble(1000) / UI.UnitScale).ToArray();
                  // If no 'x' was found, a comma is tried as the separator, but only when the
                  // invariant decimal separator is not a comma. This lets '2500,1250' work as
                  // well.
                  if (vals.Length == 1 && BA.InvariantFormat.NumberDecimalSeparator != ",") { vals = value.ToString().ToLowerInvariant().Split(',').Select(a => a.ToDouble(1000) / UI.UnitScale).ToArray(); }
                  // Both dimensions must be positive. Otherwise the edit is rejected and the sheet
                  // keeps its old size.
                  if (vals.Length == 2 && vals[0] > 0 && vals[1] > 0) 
                  { 
                     sheet.Size = new (vals[0], vals[1]); 
                     OnSheetChangedCallback?.Invoke();
                     return true;
                  }
                  return false;
               case 1:
                  // Quantity accepts any non-negative integer, including zero.
                  if (int.TryParse(value.ToString(), out var amount) && amount >= 0) 
                  { 
                     sheet.Qty = amount; 
                     return true;
                  }
                  return false;
               case 2:
                  // Priority accepts any integer, negatives included.
                  if (int.TryParse(value.ToString(), out var order))
                  {
                     sheet.Priority = order;
                     return true;
                  }
                  return false;
               case 3:
                  // The enumeration cell hands over the chosen EGrain value, which is cast
                  // directly.
                  sheet.Grain = (EGrain)value;
                  OnSheetChangedCallback?.Invoke();
                  return true;
               case 4:
                  double marg;
                  // A single number sets all four margins to the same value. A negative number
                  // rejects the edit.
                  if (BA.TryParse(value.ToString(), out marg)) 
                  { 
                     if (marg < 0) { return false; }
                     marg /= UI.UnitScale;
                     sheet.Margin = new Margin2(marg, marg, marg, marg); 
                     OnSheetChangedCallback?.Invoke();
                     return true;
                  }
                  // Otherwise the text must hold exactly four comma-separated non-negative
                  // numbers, each converted to stored units separately. Example: '5,5,10,10' with
                  // UnitScale 1 gives Margin2(5, 5, 10, 10). Any other count, or any piece that
                  // fails to parse, rejects the edit.
                  var parts = value.ToString().Trim().Split(',');
                  var n = parts.Length;
                  if (n != 4) { return false; }
                  double[] vals2 = new double[4];
                  for(int i = 0; i < n; ++i) { if (!BA.TryParse(parts[i], out vals2[i]) || vals2[i] < 0) { return false; } }
                  
                  sheet.Margin = new Margin2(vals2[0] / UI.UnitScale, vals2[1] / UI.UnitScale, vals2[2] / UI.UnitScale, vals2[3] / UI.UnitScale);
                  OnSheetChangedCallback?.Invoke();
                  return true;
            }
            return false;
         }

         /// <summary>
         /// Inserts a sheet with the layout settings' default size and margin, quantity 100 and
         /// priority 1, either at the top or at the end. It then renders with that row as the
         /// argument and returns the new sheet. The change callback is not called.
         /// </summary>
         public NestSheet AddNewSheet(bool atStart= false)
         {
            var sheetSettings = Job.Config.Settings.Layout.Sheet;
            int insertRow = atStart ? 0 : Job.Sheets.Count;
            Job.Sheets.Insert(insertRow, new NestSheet() { Size = sheetSettings.SheetSize, Qty = 100, Margin = sheetSettings.SheetMargin, Priority = 1 });
            Render(insertRow);
            return Job.Sheets[insertRow];
         }

         /// <summary>
         /// Deletes the sheet at the current Row. If a pattern uses that sheet, the user is asked
         /// first. Answering No leaves everything unchanged; otherwise those patterns are removed
         /// too. The removal loop walks backwards so RemoveAt does not shift indexes that are still
         /// to be checked.
         /// </summary>
         public void DeleteSelectedSheet()
         {
            int iSelRow = Row;
            if (iSelRow.Between(0, Job.Sheets.Count - 1))
            {
               var sheet = Job.Sheets[iSelRow];
               var overlappingLayouts = Job.Patterns.Where(a => a.Sheet == sheet);
               if (overlappingLayouts.Any())
               {
                  var yesno = MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultNo, "XL6036".XL(), "XL6037".XL(), null);
                  if (yesno == MsgBox.EResult.No) { return; }
                  for (int i = Job.Patterns.Count - 1; i >= 0; --i)
                  {
                     if (Job.Patterns[i].Sheet == sheet) { Job.Patterns.RemoveAt(i); }
                  }
               }
               Job.Sheets.RemoveAt(iSelRow);
               // After the last row is removed, the selection moves to the new last row. With no
               // sheets left this is -1.
               if (iSelRow >= Job.Sheets.Count) { iSelRow = Job.Sheets.Count - 1; }
               Render(iSelRow);
            }
         }

         public void Prepare()
         {
            // Displayed lengths depend on UI.Unit, so the table renders again only on the first
            // call or after a unit change. The last row index is passed to Render.
            if (!mRendered || mPrevUnit != UI.Unit)
            {
               Render(Job.Sheets.Count - 1);
               mRendered = true;
               mPrevUnit = UI.Unit;
            }
         }

         /// <summary>
         /// Unconditional re-render, used after sheets are added from outside the table.
         /// </summary>
         public void Refresh(int rowToSelect)
         {
            Render(rowToSelect);
         }
      }

      /// <summary>
      /// Rows come from Parts, a copy of Job.Parts reordered so that parts sharing a grouping key
      /// sit next to each other. The column count changes with Experimental.DiffPartGap and with
      /// mGroupByOrderName.
      /// </summary>
      private class PartsTable: FTable
      {
         public readonly NestJob Job;
         private bool mRendered = false;
         private EUnit mPrevUnit;
         /// <summary>
         /// True when any part has a non-blank order name. It chooses the grouping key and adds the
         /// order-name column.
         /// </summary>
         private bool mGroupByOrderName;

         /// <summary>
         /// UpdateParts runs here, so Parts is set before anything reads Rows.
         /// </summary>
         public PartsTable(NestJob job)
         {
            Job = job;
            UpdateParts();
         }

         /// <summary>
         /// Removes every selected part from the job, starting with the highest row. For each
         /// removed row above the selected row, iSelRow drops by one, so it keeps pointing at the
         /// part that followed. Example: with rows 1 and 3 selected and Row 4, iSelRow ends at 2,
         /// which is the old row 4. The index is then clamped, part indexes are renumbered and
         /// Parts is rebuilt before rendering.
         /// </summary>
         public void DeleteSelectedPart()
         {
            int iSelRow = Row;
            int[] rows = SelectedRows.OrderByDescending(a => a).ToArray();
            Row = -1;
            foreach (int ci in rows)
            {
               // Rows at or beyond the end of Parts are skipped.
               if (ci < Parts.Length) { Job.RemovePart(Parts[ci]); }
               if (ci < iSelRow) { --iSelRow; }
            }
            if (iSelRow >= Job.Parts.Count) { iSelRow = Job.Parts.Count - 1; }
            Job.UpdatePartIndex();
            UpdateParts();
            Render(iSelRow);
         }

         /// <summary>
         /// On the first show or after a unit change, renumbers the parts, renders with no
         /// selection, and then selects partToSelect if it is in Parts. Otherwise it only refreshes
         /// and keeps the current Row.
         /// </summary>
         public void Prepare(NestPart partToSelect)
         {
            if (!mRendered || mPrevUnit != UI.Unit)
            {
               Job.UpdatePartIndex();
               Render(-1);
               mRendered = true;
               mPrevUnit = UI.Unit;
               if (partToSelect != null)
               {
                  int i = Parts.IndexOf(partToSelect);
                  if (i >= 0) { Row = i; }
               }
            }
            else { Refresh(Row); }
         }

         public void Refresh(int rowToSelect)
         {
            Job.UpdatePartIndex();
            Render(rowToSelect);
         }

         /// <summary>
         /// GroupBy keeps groups in the order their keys first appear and keeps parts in order
         /// within each group. Keys are compared case-insensitively. SelectMany flattens the groups
         /// back into one array. Example: order names A, B, a become A, a, B.
         /// </summary>
         public void UpdateParts()
         {
            mGroupByOrderName = Job.Parts.Any(a => !a.OrderName.IsBlank());
            Parts = Job.Parts.GroupBy(a => mGroupByOrderName ? a.OrderName : a.CSVPath, System.StringComparer.InvariantCultureIgnoreCase).SelectMany(b => b).ToArray();
         }

         protected override string[] ColName
         {
            get
            {
               // Ten fixed columns come first. An optional part-gap column follows when
               // Experimental.DiffPartGap is on, and an optional order-name column when grouping
               // by order name. All four column arrays must grow in the same way.
               List<string> cols = ["", "", "XL6227".XL(), "XL6222".XL(), "XL6223".XL(), "XL6224".XL(), "XL6228".XL(), "XL6383".XL(), "XL6229".XL(), "Twin line"];
               if (Experimental.DiffPartGap) { cols.Add("XL2661".XL()); }
               if (mGroupByOrderName) { cols.Add("XL9034".XL()); }
               return cols.ToArray();
            }
         }
         protected override EType[] ColType
         {
            get
            {
               List<EType> cols = [EType.Icon, EType.Static, EType.Static, EType.Static, EType.Text, EType.Text, EType.Enumeration, EType.Enumeration, EType.Text, EType.Checkbox];
               if (Experimental.DiffPartGap) { cols.Add(EType.Text); };
               if (mGroupByOrderName) { cols.Add(EType.Text); }
               return cols.ToArray();
            }
         }
         protected override double[] ColWidth
         {
            get 
            {             
               List<double> cols = [20, 30, 200, 100, 70, 60, 90, 90, 60, 60];
               if (Experimental.DiffPartGap) { cols.Add(70); }
               if (mGroupByOrderName) { cols.Add(60); }
               return cols.ToArray();
            }
         }
         protected override object[] ColTooltip
         {
            get 
            {
               List<object> cols = [null, null, null, "XL6236".XL(), "XL6238".XL(), "XL6239".XL(), null, "XL6382".XL(), "XL6240".XL(), null];
               if (Experimental.DiffPartGap) { cols.Add("XL2660".XL()); }
               if (mGroupByOrderName) { cols.Add(null); }
               return cols.ToArray();
            }
         }
         protected override int Rows
         {
            get { return Parts.Length; }
         }
         protected override bool MultiSelect { get { return true; } }
         
         public NestPart[] Parts { get; private set; }

         protected override object Get(int row, int col)
         {
            var part = Parts[row];
            // When only the order-name column is added, it sits at position 10, so the index is
            // moved to 11 to reach the order-name case. Set does the same remapping.
            if (col==10 && !Experimental.DiffPartGap && mGroupByOrderName) { col = 11; } //special case when grouped by orderName
            switch (col)
            {
               // Column 0 returns an icon name. A valid part with complete quantity gets
               // 'correct', a valid incomplete part gets no icon, and any other state gets
               // 'exclaim'.
               case 0: return part.State == NestPart.EStatus.Valid ? part.Quantity.Complete? "correct" : null : "exclaim";
               case 1: return (part.Index + 1).ToString() + ".";
               case 2: return (part.Name) ?? "";
               case 3: 
                  var size = part.PartSize;
                  // In inch mode the size is scaled to display units before formatting. Otherwise
                  // it is formatted as stored.
                  if (UI.Inch) { return new Size2(size.X * UI.UnitScale, size.Y * UI.UnitScale).ToS(UI.UnitPrecision); }
                  return size.ToS(UI.UnitPrecision);
               // Shows a single number when min equals max, otherwise 'min-max', for example
               // '2-5'.
               case 4: return part.Quantity.Min == part.Quantity.Max ? part.Quantity.Min.ToString() : part.Quantity.Min.ToString() + "-" + part.Quantity.Max.ToString();
               case 5: return part.Priority;
               case 6: return part.Rotate;
               case 7: return part.Grain;
               case 8: return part.Group;
               case 9: return part.Commonline;
               case 10: return part.PartGap * UI.UnitScale;
               case 11: return part.OrderName ?? "";
               default: return "";
            }
         }

         /// <summary>
         /// Only the status cell of a part that is not Valid is tinted: a warning brush for a
         /// material mismatch, an error brush for any other state, each with a selected variant.
         /// </summary>
         protected override Brush GetBackground(int row, int col)
         {
            if (col == 0)
            {
               NestPart part = Parts[row];                           
               if (part.State != NestPart.EStatus.Valid)
               {
                  if (part.State == NestPart.EStatus.MaterialMismatch)
                  {
                     return IsSelected(row) ? FBrush.WarnCellSelected : FBrush.WarnCell;
                  }
                  else
                  {
                     return IsSelected(row) ? FBrush.ErrorCellSelected : FBrush.ErrorCell;
                  }
               }
            }
            return base.GetBackground(row, col);
         }

         protected override Color32 GetForeground(int row, int col)
         {
            if (col== 0) { return Color32.Red; }
            return Color32.Nil;
         }

         /// <summary>
         /// Uses the same key as UpdateParts, so group headers match the row order.
         /// </summary>
         protected override string GetGroupName(int row)
         {
            var part = Parts[row];
            return mGroupByOrderName ? part.OrderName : part.CSVPath;
         }

         /// <summary>
         /// Status tooltip: the state text for a part that is not Valid, or a completion text when
         /// its quantity is complete.
         /// </summary>
         protected override object GetTooltip(int row, int col)
         {
            if (col == 0)
            {
               NestPart part = Parts[row];
               if (part.State != NestPart.EStatus.Valid) { return part.State.XL(); }
               if (part.Quantity.Complete) { return "XL6288".XL(); }
            }
            return null;
         }

         protected override bool OnStaticTextClick(int row, int col)
         {
            //on click of material mismatch warning, ignore material for that particular nest part(s)
            if (col == 0) 
            { 
               var part = Parts[row]; 
               if (part.State == NestPart.EStatus.MaterialMismatch)
               {
                  // When more than one part has a mismatch, a second choice is offered that
                  // applies to all of them.
                  int mismatchCnt = Job.Parts.Count(a => a.State == NestPart.EStatus.MaterialMismatch);
                  string[] btns= mismatchCnt > 1 ? ["XL6258".XL(), "XL6259".XL()] : ["XL6258".XL()];
                  // Choice 0 ignores the mismatch for this part only. Choice 1 ignores it for
                  // every mismatched part. Any other result changes nothing, and the click is
                  // still reported as consumed.
                  var choice = UI.PickOne(btns, -1, false);
                  if (choice == 0) 
                  { 
                     part.IgnoreMaterialMismatch();
                     Refresh(row);
                  }
                  else if (choice == 1)
                  {
                     foreach (var nestPart in Job.Parts)
                     {
                        if (nestPart.State == NestPart.EStatus.MaterialMismatch)
                        {
                           nestPart.IgnoreMaterialMismatch();
                        }
                     }
                     Refresh(row);
                  }
                  return true; 
               }
            }
            return false; 
         }

         protected override bool Set(int row, int col, object value)
         {
            // Columns 0 to 3 are display-only and always reject edits.
            var part = Parts[row];
            if (col == 10 && !Experimental.DiffPartGap && mGroupByOrderName) { col = 11; } //special case when grouped by orderName
            switch (col)
            {
               case 0: return false;
               case 1: return false;
               case 2: return false;
               case 3: return false;
               case 4: 
                  // Min and max come from TryParseRange. A negative min rejects the edit.
                  if (value.ToString().TryParseRange(out int minQty, out int maxQty) && minQty >= 0) 
                  { 
                     part.Quantity.Min = minQty; 
                     part.Quantity.Max = maxQty; 
                     return true; 
                  }
                  return false;
               case 5:
                  if (int.TryParse(value.ToString(), out int ord))
                  {
                     part.Priority = ord;
                     return true;
                  }
                  return false;
               case 6: part.Rotate = (NestPart.ERotationConstraints)value; return true;
               case 7: part.Grain = (EGrain)value; return true;
               case 8: 
                  if (int.TryParse(value.ToString(), out int grp))
                  {
                     part.Group = grp;
                     return true;
                  }
                  return false;
               case 9: part.Commonline = (bool)value; return true;
               case 10:
                  // The part gap is converted to stored units and written both to the nest part
                  // and to the underlying part info as a float.
                  if (double.TryParse(value.ToString(), out var pg))
                  {
                     part.PartGap = part.Part.Info.PartGap = (float)(pg / UI.UnitScale);
                     return true;
                  }
                  return false;
               case 11:
                  var orderName = value.ToString();
                  // A new order name can change the grouping and row order. UpdateParts and Render
                  // are therefore deferred through BA.Post rather than run while this Set is still
                  // in progress.
                  if (part.OrderName != orderName)
                  {
                     part.OrderName = orderName;
                     BA.Post(() =>
                     {
                        UpdateParts();
                        Render(0);
                     });
                  }
                  // Reports success even when the name is unchanged.
                  return true;
            }
            return false;
         }
      }
   }
}
