/*
 * Shows a report view on a canvas and lays columns of buttons over it, built by reflection from
 * the report's data source. Level 0 lists each data-source entry. Clicking a class or sub-object
 * button opens the next column with its members that carry RepAttribute, and clicking a leaf
 * member adds matching report items at the next free position in the report container. While a
 * subreport is being edited, a separate panel at the top right lists the members of the bound
 * collection's element type plus a Return button, and the level-0 column keeps only the "Sys"
 * entry. The frame reacts to report property changes through a watch that it subscribes on Loaded
 * and drops on Unloaded.
 */
using Flux.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flux {
   public class ReportFrame : Canvas {

      internal enum EBtnTag { Class, SubObject, TextProperty, ImageProperty, TableProperty,
         ThumbnailsProperty, BitmapProperty, ShapeProperty, LabelProperty, CloseSubreport, CodeProperty}

      /// <summary>
      /// Data attached to each button's Tag. Path is the dotted member path from a data-source key,
      /// and Level is the index of the column the button sits in; Selected is the only mutable
      /// state.
      /// </summary>
      internal class BtnTag { 
         public readonly EBtnTag Kind;
         public readonly object  Value;
         public readonly string  Path;
         public readonly int     Level;
         public readonly string  Name;
         public          bool    Selected;

         public BtnTag(EBtnTag kind, object value, string path, int level, string name)
         {
            Kind  = kind;
            Value = value;
            Path  = path;
            Level = level;
            Name  = name;
         }

         /// <summary>
         /// Classifies a field or property by its type, and the later tests override the earlier
         /// ones, so the last match wins: a string[] ends up as CodeProperty even if IsVector also
         /// accepted it. The member must be a FieldInfo or PropertyInfo, since anything else would
         /// reach a null cast.
         /// </summary>
         public BtnTag(MemberInfo mi, string path, string name) {
            Value = mi;
            Name  = name;
            Kind  = EBtnTag.TextProperty;
            // For example, path "Order" and member "Date" give "Order.Date".
            Path  = path + "." + mi.Name;
            Level = 0;
            Type fType;
            if (mi is FieldInfo) {
               fType = (mi as FieldInfo).FieldType;
            }
            else {
               fType = (mi as PropertyInfo).PropertyType;
            }
            if (fType.GetMembers().Any(a => a.HasAttribute<RepAttribute>())) {
               Kind = EBtnTag.SubObject;  
            }
            if (typeof(IPictureSource).IsAssignableFrom(fType)) {
               Kind = EBtnTag.ImageProperty;
            }
            if (typeof(IThumbnailsSource).IsAssignableFrom(fType)) {
               Kind = EBtnTag.ThumbnailsProperty;
            }
            if (fType.IsVector(out Type eType)) {
               // Tables keep the element type instead of the MemberInfo; MakeTable casts Value
               // back to Type.
               Value = eType;
               Kind = EBtnTag.TableProperty;
            }
            if (fType == typeof(RIBitmap)) {
               Kind = EBtnTag.BitmapProperty;
            }
            if (fType == typeof(RIShape)) {
               Kind = EBtnTag.ShapeProperty;
            }
            if (fType == typeof(RILabel))
            {
               Kind = EBtnTag.LabelProperty;
            }
            if (fType == typeof(string[])) {
               Kind = EBtnTag.CodeProperty;
            }
         }

         /// <summary>
         /// Reuses the classification above, then re-roots the path under the parent and goes one
         /// column deeper: parent "Order" at level 0 with member "Customer" gives "Order.Customer"
         /// at level 1.
         /// </summary>
         public BtnTag(MemberInfo mi, BtnTag parent, string name) : this(mi, "", name) {
            Path  = parent.Path + "." + mi.Name;
            Level = parent.Level + 1;
         }

         /// <summary>
         /// Drops the last segment: "Order.Customer.Name" gives "Order.Customer". The path must
         /// contain a dot, or Substring receives -1.
         /// </summary>
         public string SourcePath => Path.Substring(0, Path.LastIndexOf('.'));

         /// <summary>
         /// Icon resource name per kind; TextProperty and any other unlisted kind fall back to
         /// "pencil".
         /// </summary>
         public string IconName {
            get {
               switch (Kind) {
                  case EBtnTag.Class: return "object";
                  case EBtnTag.ImageProperty: return "camera";
                  case EBtnTag.ThumbnailsProperty: return "photos";
                  case EBtnTag.TableProperty: return "viewdetails";
                  case EBtnTag.SubObject: return "openfolder";
                  case EBtnTag.CloseSubreport: return "return";
                  case EBtnTag.BitmapProperty: return "picture";
                  case EBtnTag.ShapeProperty: return "polygon";
                  case EBtnTag.LabelProperty: return "add-row";
                  case EBtnTag.CodeProperty: return "ricode";
                  default: return "pencil";
               }
            }
         }
      }

      Brush mBtnBrush = BA.Clr(235, 235, 242).ToBrush();
      Brush mOverBrush = UI.MakeTexBrush("rbtn-over");
      Brush mSelOverBrush = UI.MakeTexBrush("rbtn-sel-over");
      bool mShowSourceButtons;
      StackPanel mSubreportPanel;
      bool mShowSubreportButtons;
      /// <summary>
      /// One StackPanel per level, so an index into this list equals BtnTag.Level.
      /// </summary>
      List<StackPanel> mColumns = new List<StackPanel>();
      Report      mReport;
      ReportSettings mSet;
      ReportView  mView;
      Dictionary<string, object> mDataSource;

      /// <summary>
      /// Report.Current is set at once so that it is valid before the first Loaded, and Loaded sets
      /// it again for later reloads.
      /// </summary>
      public ReportFrame(Report rep) {
         mDataSource = rep.Source;
         Report.Current = rep;
         mSet = (mReport = rep).Settings;
         Children.Add(mView = new ReportView(rep, this));
         // Keeps the view's transform in step with the canvas size.
         SizeChanged += (s, e) => mView.UpdateXfm();
         if (rep.View != Report.EView.TextOnly) {
            ShowSourceButtons = true;
         }
         Loaded += (s, e) => { Report.Current = mReport; mReport.PWatch(ReportChanged); };
         Unloaded += (s, e) => { Report.Current = null; mReport.PUnwatch(ReportChanged); };
         ClipToBounds = true;
      }

      /// <summary>
      /// Set-only, and a no-op when the value does not change. True builds the level-0 column, one
      /// Class button per data-source entry; false removes every column from the canvas.
      /// </summary>
      public bool ShowSourceButtons {
         set {
            if (mShowSourceButtons == value) return;
            mShowSourceButtons = value;
            if (value) {
               bool first = true;
               foreach (var name_src in mDataSource) {
                  // In subreport mode only "Sys" stays, because the subreport panel supplies the
                  // other level-0 buttons.
                  if (mShowSubreportButtons && name_src.Key != "Sys") continue;
                  BtnTag tag = new BtnTag(EBtnTag.Class, name_src.Value.GetType(), name_src.Key, 0, name_src.Key);
                  // The first call passes first = true, so ShowButton discards any existing
                  // level-0 column and starts a fresh one.
                  ShowButton(tag, ref first);
                  first = false;
               }
            } else {
               while (mColumns.Count > 0) {
                  Children.Remove(mColumns.RemoveLast());   
               }
            }
         }
      }

      /// <summary>
      /// Builds or removes the subreport panel. The editing subreport's Path must hold a dot. For
      /// "Orders.Lines", bind is "Orders", and "Lines" is resolved on that object's type to an
      /// array or generic collection whose element members become buttons.
      /// </summary>
      bool ShowSubreportButtons  {
         set {
            if (mShowSubreportButtons == value) return;
            if ((mShowSubreportButtons = value) == true) {
               StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
               string     path  = (mReport.EditingSubreport as RItem).Path;
               int        di    = path.IndexOf('.');
               string     bind  = path.Substring(0, di);
               // If the bound key is absent, the flag is reset and the method returns before the
               // source columns are rebuilt.
               if (!mDataSource.Keys.Contains(bind)) { mShowSubreportButtons = false; return; }
               object     bindo = mDataSource[bind];
               Type       bindt = bindo.GetType();
               Type       eletype = BA.GetFieldType(bindt, path.Substring(di + 1));
               if (eletype.IsArray) {
                  eletype = eletype.GetElementType();
               } else {
                  // A collection that is not an array is read through its first generic argument.
                  eletype = eletype.GetGenericArguments()[0];
               }
               foreach (MemberInfo memi in eletype.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                  if (memi is PropertyInfo || memi is FieldInfo) {
                     RepAttribute ra = memi.GetCustomAttribute<RepAttribute>();
                     if (ra != null) {
                        // "[0]" puts the paths under the first element, so member "Qty" becomes
                        // "Orders.Lines[0].Qty" at level 0.
                        BtnTag tag = new BtnTag(memi, path + "[0]", ((object)ra.Tag).XL());
                        panel.Add(MakeButton(tag));
                     }
                  }
               }
               BtnTag tag2 = new BtnTag(EBtnTag.CloseSubreport, null, null, 0, "Return");
               FrameworkElement btn = MakeButton(tag2);
               btn.Margin = Geo.Thk(0, 16, 0, 0);
               panel.Add(btn);
               // Measuring with a large bound gives the panel's natural size. It is then pinned 12
               // px from the right and top edges, using the current ActualWidth.
               panel.Measure(new Size(10000, 1000));
               panel.Width = panel.DesiredSize.Width;
               panel.Height = panel.DesiredSize.Height;
               SetLeft(panel, ActualWidth - panel.Width - 12);
               SetTop(panel, 12);
               Children.Add(mSubreportPanel = panel);
            } else {
               Children.Remove(mSubreportPanel);
               mSubreportPanel = null;
            }
            // Toggling off and on rebuilds the level-0 column so the "Sys" filter follows the new
            // flag, and it leaves source buttons shown whatever they were before.
            ShowSourceButtons = false;
            ShowSourceButtons = true;
         }
      }

      /// <summary>
      /// Watch callback registered on Loaded. A view change toggles the source buttons, and
      /// entering or leaving a subreport toggles the subreport panel.
      /// </summary>
      void ReportChanged(object sender, EProp prop) {
         switch (prop) {
            case EProp.ReportView:
               ShowSourceButtons = mReport.View != Report.EView.TextOnly;
               break;
            case EProp.EditingSubreport:
               ShowSubreportButtons = mReport.EditingSubreport != null;
               break;
         }
      }

      /// <summary>
      /// Appends a button to the column for its level. Deeper columns are removed first. When first
      /// is set, the column at that level is removed too, so a new listing replaces the old one
      /// instead of extending it.
      /// </summary>
      void ShowButton(BtnTag btnTag, ref bool first) {
         while (mColumns.Count > btnTag.Level + 1) {
            Children.Remove(mColumns.RemoveLast());
         }
         while (first && mColumns.Count > btnTag.Level) {
            Children.Remove(mColumns.RemoveLast());
         }
         if (mColumns.Count <= btnTag.Level) {
            StackPanel panel = new StackPanel();
            int       x = 8;
            // A new column starts 2 px right of the previous one's right edge: previous left 8
            // with ActualWidth 120 gives x = 130. The first column sits at x = 8.
            if (mColumns.Count > 0) {
               StackPanel par = mColumns.Final();
               x = (int)(GetLeft(par) + par.ActualWidth) + 2;
            }
            SetLeft(panel, x);
            SetTop(panel, 8);
            Children.Add(panel);
            mColumns.Add(panel);
         }
         StackPanel panel1 = mColumns.Last();
         panel1.Children.Add(MakeButton(btnTag));
         first = false;
      }

      /// <summary>
      /// Closes every column deeper than the clicked button, then marks it selected and clears its
      /// siblings so that hover colours stay consistent. The column is fetched before trimming.
      /// </summary>
      void Highlight(BtnTag btnTag) {
         StackPanel airspace = mColumns[btnTag.Level];
         while (mColumns.Count > btnTag.Level + 1) {
            Children.Remove(mColumns.RemoveLast());
         }
         // While a subreport panel is shown, level-0 siblings are looked up in that panel instead
         // of the first column.
         if (btnTag.Level == 0 && mReport.EditingSubreport != null && mSubreportPanel != null) {
            airspace = mSubreportPanel;
         }
         var buttons = airspace.Children.OfType<StackPanel>();
         foreach (StackPanel button in buttons) {
            BtnTag tag = (BtnTag) button.Tag;
            if (tag == btnTag) {
               button.Background = Brushes.LightBlue;
               tag.Selected = true;
            } else {
               button.Background = mBtnBrush;
               tag.Selected = false;
            }
         }
      }

      /// <summary>
      /// The button is a horizontal StackPanel holding an icon and a label, with the tag in Tag so
      /// the mouse handlers can recover it.
      /// </summary>
      FrameworkElement MakeButton(BtnTag tag) {
         StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
         panel.Background = mBtnBrush;
         panel.Tag = tag;
         TextBlock tbx;
         panel
            .Add(new Image() {
               Source = UI.GetUIIcon(tag.IconName, 16, UI.EIconStyle.Normal),
               Width = 16d, Height = 16d, Margin = Geo.Thk(6, 1, 2, 1)
            })
            .Add(tbx = new TextBlock() {
               Text = tag.Name, Margin = Geo.Thk(3, 3, 6, 2)
            }.SetFont(Theme.EFont.UI));
         // The panel is measured once to fix its height, desired height + 1, and its minimum
         // width. The 1 px bottom margin separates stacked buttons.
         panel.Measure(new Size(1000, 1000));
         int  height =  (int) panel.DesiredSize.Height + 1;
         panel.SetMargin(0, 0, 0, 1).Height = height;
         panel.MinWidth = panel.DesiredSize.Width;
         panel.MinHeight = height;
         panel.MouseEnter += OnMouseEnter;
         panel.MouseLeave += OnMouseLeave;
         panel.MouseLeftButtonDown += ButtonClicked;
         return panel;
      }

      void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
         StackPanel panel = (StackPanel)sender;
         BtnTag tag = (BtnTag) panel.Tag;
         // LightBlue matches the colour that Highlight gives to the selected button.
         panel.Background = tag.Selected ? Brushes.LightBlue : mBtnBrush;
      }

      void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
         StackPanel panel = (StackPanel)sender;
         BtnTag tag = (BtnTag) panel.Tag;
         panel.Background = tag.Selected ? mSelOverBrush : mOverBrush;
      }

      /// <summary>
      /// Highlights the clicked button unless it is Return, then dispatches on its kind. first
      /// starts true so that the first child button replaces any column already open at the child
      /// level.
      /// </summary>
      void ButtonClicked(object sender, System.Windows.Input.MouseButtonEventArgs e) {
         bool first = true;
         BtnTag btnTag = (BtnTag) ((FrameworkElement)sender).Tag;
         if (btnTag.Kind != EBtnTag.CloseSubreport) {
            Highlight(btnTag);
         }
         switch (btnTag.Kind) {
            case EBtnTag.CloseSubreport: 
               mReport.EditingSubreport = null;
               BHub.ClearSelection();
               break;
            case EBtnTag.SubObject: {
                  // A sub-object tag still holds its MemberInfo, so the member's declared type
                  // supplies the child buttons.
                  Type mt = btnTag.Value is FieldInfo fi ? fi.FieldType : ((PropertyInfo)btnTag.Value).PropertyType;
                  foreach (MemberInfo memi in mt
                  .GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                     if (memi is PropertyInfo || memi is FieldInfo) {
                        RepAttribute ra = memi.GetCustomAttribute<RepAttribute>();
                        if (ra != null) {
                           ShowButton(new BtnTag(memi, btnTag, ((object)ra.Tag).XL()), ref first);
                        }
                     }
                  }
                  // In subreport mode the new column is moved to the top right, left of the
                  // subreport panel: x = ActualWidth - column width - panel width - 14.
                  if (mReport.EditingSubreport != null && mSubreportPanel != null) {
                     var panel = mColumns.Final();
                     panel.Measure(new Size(10000, 1000));
                     panel.Width = panel.DesiredSize.Width;
                     panel.Height = panel.DesiredSize.Height;
                     int x = 14;
                     SetLeft(panel, ActualWidth - panel.Width - mSubreportPanel.ActualWidth - x);
                     SetTop(panel, x);
                     
                  }
                  break;
               }
            case EBtnTag.Class: {
                  Type type = (Type)btnTag.Value;
                  foreach (MemberInfo memi in type
                  .GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                     if (memi is PropertyInfo || memi is FieldInfo) {
                        RepAttribute ra = memi.GetCustomAttribute<RepAttribute>();
                        if (ra != null) {
                           ShowButton(new BtnTag(memi, btnTag, ((object)ra.Tag).XL()), ref first);
                        }
                     }
                  }
                  break;
               }
            case EBtnTag.TableProperty: {
                  // Table
                  if (mReport.EditingSubreport != null) {
                     MakeTable(btnTag);
                  } else {
                     EGTag res = UI.PickOne(
                        EGTag.AddTable, EGTag.AddBand, EGTag.Separator, EGTag.Cancel);
                     switch (res) {
                        case EGTag.AddTable: 
                           MakeTable(btnTag); 
                           break;
                        case EGTag.AddBand: 
                           MakeSubreport(btnTag); 
                           break;
                     }
                  }
                  break;
               }
            case EBtnTag.TextProperty: {
                  MakeField(btnTag);
                  break;
               }
            case EBtnTag.CodeProperty: {
                  MakeCode(btnTag);
                  break;
               }
            case EBtnTag.ImageProperty: {
                  MakePicture(btnTag);
                  break;
               }
            case EBtnTag.BitmapProperty: {
                  MakeBitmap();
                  break;
               }
            case EBtnTag.ShapeProperty: {
                  MakeShape();
                  break;
               }
            case EBtnTag.LabelProperty: {
                  // The label counts pages only when the path matches "Sys.PageNo" under EqualsIC.
                  MakeLabel(btnTag.Path.EqualsIC("Sys.PageNo"));
                  break;
               }
            case EBtnTag.ThumbnailsProperty: {
                  MakeThumbnails(btnTag);
                  break;
               }
         }
         // Marks the click as handled so that it does not route further up the element tree.
         e.Handled = true;
      }

      /// <summary>
      /// Starts at the top-left page margin, or just inside the editing subreport's bound, 4 below
      /// its top. If the container has items, Y moves to 4 below the lowest bottom, rounded:
      /// bottoms of 120.3 and 200.6 give Y = 205. X stays unchanged.
      /// </summary>
      Point2 GetNextPos() {
         Point2 pos = Geo.P2(mSet.RepMargin.Left, mSet.RepMargin.Top);
         var sub = mReport.EditingSubreport;
         if (sub != null) {
            pos = Geo.P2(sub.Bound.XMin, sub.Bound.YMin + 4);
         }
         var items = mReport.Container;
         if (items.Count > 0) {
            pos = pos.WithY(Math.Round(items.Max(a => a.Bound.YMax) + 4));
         }
         return pos;
      }

      /// <summary>
      /// Adds a caption taken from the last path segment, 108 wide, and a 200-tall thumbnails box
      /// below it that stretches to the right margin.
      /// </summary>
      void MakeThumbnails(BtnTag d) {
         Point2 pos = GetNextPos();
         ReportSettings set = mReport.Settings;
         double height = set.RItemDefault.GetTextLineHeight() + 2;
         var label = new RILabel(mReport, d.Path.Split('.').Final().UnCamel() + ":") {
            Bound = new Bound2(pos.X, pos.Y, pos.X + 108, pos.Y + height)
         };
         pos = pos.MoveY(height);
         var pictures = new RIThumbnails(mReport, d.Path) {
            Bound = new Bound2(pos.X, pos.Y, set.PageSize.X - set.RepMargin.Right, pos.Y + 200)
         };
         mReport.Container.AddM(label, pictures);
      }

      /// <summary>
      /// A new picture takes half the printable width, less a 24 gap, with 0.65 of that as height.
      /// A page of 800 with margins of 50 gives width 338 and height 220.
      /// </summary>
      void MakePicture(BtnTag d) {
         Point2 pos = GetNextPos();
         double wid = (mSet.PageSize.X - mSet.RepMargin.Left - mSet.RepMargin.Right - 24) / 2;
         double hei = Math.Round(wid * 0.65);
         double thei = mReport.Settings.RItemDefault.GetTextLineHeight();

         RIPicture pict = null;
         if (mReport.Container.Count > 0) {
            pict = mReport.Container.Final() as RIPicture;
         }
         // If the last item is a picture with room for one more to its right, the new caption and
         // picture go 12 to its right and copy its size. The caption starts one line above, level
         // with the previous caption.
         if (pict != null && pict.Bound.XMax < mSet.PageSize.X - mSet.RepMargin.Right - wid) {
            pos = new Point2(pict.Bound.XMax + 12, pict.Bound.YMin - thei);
            wid = pict.Bound.Width;
            hei = pict.Bound.Height;
         }
         string srcPath = d.SourcePath;
         var label = new RILabel(mReport, d.Path.Split('.').Final().UnCamel() + ":") {
            Bound = new Bound2(pos.X, pos.Y, pos.X + wid, pos.Y + thei),
            VisibilitySourcePath = srcPath
         };
         pos = pos.MoveY(thei);
         pict = new RIPicture(mReport, d.Path) {
            Bound = new Bound2(pos.X, pos.Y, pos.X + wid, pos.Y + hei) ,
            VisibilitySourcePath = srcPath
         };
         mReport.Container.AddM(label, pict);
      }

      void MakeBitmap() {
         Point2 pos = GetNextPos();
         // Bitmaps and shapes have no data binding and start as 108 × 108 boxes at the next
         // position.
         var bitmap = new RIBitmap(mReport) {
            Bound = new Bound2(pos.X, pos.Y, pos.X + 108, pos.Y + 108)
         };
         mReport.Container.Add(bitmap);
      }

      void MakeShape() {
         Point2 pos = GetNextPos();
         var shape = new RIShape(mReport) {
            Bound = new Bound2(pos.X, pos.Y, pos.X + 108, pos.Y + 108)
         };
         mReport.Container.Add(shape);
      }

      /// <summary>
      /// A band 144 tall, stretching to the right margin. It goes into Items rather than Container
      /// and becomes the current selection.
      /// </summary>
      void MakeSubreport(BtnTag d) {
         Point2 pos = GetNextPos();
         RISubreport band = new RISubreport(mReport, d.Path) {
            Bound = new Bound2(pos.X, pos.Y, mSet.PageSize.X - mSet.RepMargin.Right, pos.Y + 144)
         };
         mReport.Items.Add(band);
         BHub.Selection = band;
      }

      /// <summary>
      /// Adds a caption and a 72-tall table spanning to the right margin. The table gets a column
      /// for each public property of the element type whose RepAttribute has AutoInclude set.
      /// </summary>
      void MakeTable(BtnTag d) {
         Point2 pos = GetNextPos();
         Type type = (Type)d.Value;
         double height = mReport.Settings.RItemDefault.GetTextLineHeight();
         var label = new RILabel(mReport, d.Path.Split('.').Final().UnCamel() + ":") {
            Bound = new Bound2(pos.X, pos.Y, pos.X + 108, pos.Y + height)
         };
         pos = pos.MoveY(height);
         var tab = new RITable(mReport, d.Path) {
            Bound = new Bound2(pos.X, pos.Y, mSet.PageSize.X - mSet.RepMargin.Right, pos.Y + 72)
         };
         foreach (var pi in type.GetProperties()) {
            var ia = pi.GetCustomAttribute<RepAttribute>();
            if (ia != null && ia.AutoInclude) {
               tab.Cols.Add(new RITable.Column(pi));
            }
         }
         mReport.Container.AddM(label, tab);
      }

      void MakeLabel(bool isPageNo = false) {
         Point2 pos = GetNextPos();
         ReportSettings set = mReport.Settings;
         double height = set.RItemDefault.GetTextLineHeight() + 2;
         // The placeholder text marks whether the label shows a page number or plain text.
         var label = new RILabel(mReport, isPageNo ? "<Page>" : "<Text>") {
            Bound = new Bound2(pos.X, pos.Y, pos.X + 108, pos.Y + height),
            IsPageNo = isPageNo
         };
         mReport.Container.Add(label);
      }

      void MakeCode(BtnTag d) {
         // X is forced to the left margin, so code blocks always start at the page edge, even
         // inside a subreport.
         Point2 pos = GetNextPos().WithX(mSet.RepMargin.Left);
         ReportSettings set = mReport.Settings;
         double height = set.RItemDefault.GetTextLineHeight();
         var label = new RILabel(mReport, d.Name + ":") {
            Bound = new Bound2(pos.X, pos.Y, pos.X + 144, pos.Y + height)
         };
         pos = pos.MoveY(height);
         // The box spans the printable width, is 48 tall and uses an 8 pt monospaced font.
         var code = new RICode(mReport, d.Path) {
            Bound = new Bound2(pos.X, pos.Y, pos.X + mSet.PageSize.X - mSet.RepMargin.Left - mSet.RepMargin.Right, pos.Y + 48)
         };
         code.Settings.FontFamily = "Consolas";
         code.Settings.FontSize = 8;
         mReport.Container.AddM(label, code);
      }

      /// <summary>
      /// Places the field below the last field, or at the next free position 
      /// if that spot would overlap an existing item.
      /// </summary>
      void MakeField(BtnTag btnTag) {

         Bound2 br, bf = Bound2.Empty;
         double height = mReport.Settings.RItemDefault.GetTextLineHeight() + 2;
         // The candidate slot sits under the last RIField, shifted down by its height + 4. It is
         // dropped if it touches any existing item.
         var fi = mReport.Container.LastOrDefault(a => a is RIField);
         if (fi != null) {
            double offset = 0;
            bf = fi.Bound.Translated(offset, fi.Bound.Height + 4);
            if (mReport.Container.Any(a => a.Bound.Intersects(bf))) {
               bf = Bound2.Empty;
            }
         }
         if (bf.IsEmpty) {
            Point2 pos = GetNextPos().WithX(mSet.RepMargin.Left);
            // Fallback: the field starts 96 right of the left margin and is 108 wide, which leaves
            // room for a caption to its left.
            bf = new Bound2(pos.X + 96, pos.Y, pos.X + 96 + 108, pos.Y + height);
         }
         string srcPath = btnTag.SourcePath;
         RILabel bl = new RILabel(mReport, btnTag.Name + ":") {
            VisibilitySourcePath = srcPath
         };
         // A field starting beyond 112 gets a right-aligned caption, 96 wide, directly to its
         // left: a left margin of 40 gives a field at 136 and a caption from 40 to 136. Otherwise
         // the caption takes the slot, 2 shorter, and the field moves below it.
         if (bf.XMin > 112) {
            bl.Settings.TextAlignment = ETextAlign.Right;
            br = new Bound2(bf.XMin - 96, bf.YMin, bf.XMin, bf.YMax);
         } else {
            br = bf;
            br.YMax -= 2;
            bf = bf.Translated(0, br.Height);
         }
         bl.Bound = br;
         RIField rf = new RIField(mReport, btnTag.Path) {
            Bound = bf,
            VisibilitySourcePath = srcPath
         };
         mReport.Container.AddM(bl, rf);
      }

      /// <summary>
      /// Fits the view to the report's content.
      /// </summary>
      internal void ZoomExtents() {
         mView.ZoomExtents();
      }
   }
}
