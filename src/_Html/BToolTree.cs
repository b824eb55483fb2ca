/*
 * Shows tools as a tree with one root node, a node per kind and, under each kind, a node per
 * group, and fires Selection whenever the selected node changes. Kind nodes store the kind in Tag
 * and group nodes store a (kind, group) tuple, while the root has no Tag. SelectedTools reads the
 * selected node's Tag to filter the stored list.
 */
using Flux.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Flux {
   public class BToolTree : TreeView, INotifyPropChanged {
      public BToolTree(IEnumerable<BTool> tools) {
         BorderThickness=Geo.Thk(0);
         Background = System.Windows.Media.Brushes.Transparent;
         Tools = tools;
         SelectedItemChanged += delegate(object _, RoutedPropertyChangedEventArgs<object> _) { PFire(EProp.Selection); };
      }
      public IEnumerable<BTool> Tools { set {
         Items.Clear();
         TreeViewItem tvi = new TreeViewItem { Header = EBToolShape.CT.XL(), IsExpanded=true, IsSelected=true };
         Items.Add(tvi);
         // Sorting by kind, then group, lets the loop start a new node each time Kind or Group
         // changes from the previous tool.
         mTools = value.OrderBy(a => a.Kind).ThenBy(a => a.Group).ThenBy(a => a.Name).ToList();
         TreeViewItem icg = null;
         BTool.EKind OKind = (BTool.EKind)999;
         string OGroup = "??";
         foreach (BTool bt in mTools) {
            if (bt.Kind != OKind) {
               icg = new TreeViewItem { Header = (OKind=bt.Kind).XL(), IsExpanded=true, Tag=OKind };
               tvi.Items.Add(icg);
               // Resetting the group forces a fresh group node under every new kind, even when the
               // same group name occurs in two kinds.
               OGroup = "??";
            }
            if (bt.Group!=OGroup) {
               object grp = OGroup = bt.Group;
               // Hyphens are removed before parsing, so a group that matches an EBToolShape gets
               // that shape's localized header; any other group uses its raw name.
               if (Enum.TryParse(bt.Group.Replace("-",""),out EBToolShape sh)) grp = sh.XL();
               TreeViewItem tvig = new TreeViewItem { Header = grp, Tag=Tuple.Create(OKind,OGroup) };
               icg?.Items.Add(tvig);
            }
         }
      } }
      /// <summary>
      /// No node selected, or the untagged root, yields all tools; a kind node filters by kind, and
      /// any other node is treated as a group tuple.
      /// </summary>
      public IEnumerable<BTool> SelectedTools {
         get {
            if (mTools==null) return Array.Empty<BTool>();
            TreeViewItem tvi=(TreeViewItem)SelectedItem;
            if (tvi?.Tag==null) return mTools;
            if (tvi.Tag is BTool.EKind tag1) return mTools.Where(a => a.Kind == tag1);
            Tuple<BTool.EKind,string> tag2 = (Tuple<BTool.EKind,string>)tvi.Tag;
            return mTools.Where(a => a.Kind == tag2.Item1 && a.Group == tag2.Item2);
         }
      }

      #region INotifyPropChanged
      public void PWatch(PropChangedHandler h, [CallerFilePath] string f="", [CallerLineNumber] int n=0) => BA.PWatch(ref mPCHandler,h,f,n);
      public void PUnwatch(PropChangedHandler h) => BA.PUnwatch(ref mPCHandler,h);
      public void PFire(EProp p) => mPCHandler.Fire(this,p);
      #endregion

      #region Privates
      List<BTool>         mTools;
      PropChangedHandler  mPCHandler;
      #endregion
   }
}
