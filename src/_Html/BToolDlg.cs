using System.Windows;
using System.Windows.Controls;

namespace Flux
{
	/// <summary>The bend-tool dialogs, in a plain window: the tools in a tree of kinds and groups (BToolTree) beside their
	/// pictures (BToolPanel). Hub.RunDialog opens them for a part in bending: Tool and SetupTools offer the brake's tools of
	/// the selected mounts' kind, the one picked replaces them; Check shows the tools of the part's setups with what is
	/// wrong with each. Hub.Edit opens a mount's (mount, EGTag.Inventory): the brake's tools with their priority and stock.</summary>
	public class BToolDlg : Window
	{
		BToolDlg(string title, List<BToolPanel.Item> items, bool priority)
		{
			Title		= title;
			Width		= 900;
			Height		= 600;
			var tree	= new BToolTree(items.Select(a => a.Tool));
			Panel		= new BToolPanel { Items = items, ShowPriority = priority };
			tree.PWatch((_, _) => Panel.Items = [.. items.Where(a => tree.SelectedTools.Contains(a.Tool))]);
			var dock	= new DockPanel();
			DockPanel.SetDock(tree, Dock.Left);
			dock.Children.Add(tree);
			dock.Children.Add(Panel);
			Content		= dock;
		}

		public BToolPanel Panel { get; }

		/// <summary>Hub.RunDialog for the bend-tool dialogs; the other dialogs go on to next</summary>
		public static Action<EDlg, object> Runner(Action<EDlg, object> next) => (dlg, obj) =>
		{
			var tech = (obj as Part)?.BendTech;
			if (tech == null || dlg is not (EDlg.Tool or EDlg.SetupTools or EDlg.Check)) { next(dlg, obj); return; }
			if (dlg == EDlg.Check)
			{	BA.RunDialog(new BToolDlg(dlg.XL(), [.. tech.Setups.SelectMany(a => a.Mounts).Select(a => a.Tool).Distinct()
										.Select(a => new BToolPanel.Item(a) { IsAlreadyUsed = true, Issue = tech.GetToolIssue(a) })], false));
				return;
			}
			var mounts = tech.Setups.SelectMany(a => a.Mounts).Where(a => a.IsSelected).ToArray();
			if (mounts.Length == 0) return;
			var win = new BToolDlg(dlg.XL(), [.. tech.Inventory.Tools.Where(a => a.Kind == mounts[0].Tool.Kind && tech.BMachine.CanUse(a))
										.Select(a => new BToolPanel.Item(a) { IsAlreadyUsed = mounts.Any(m => m.Tool == a) })], false);
			win.Panel.PWatch((_, p) => { if (p == EProp.Selection) win.DialogResult = true; });
			if (BA.RunDialog(win) && win.Panel.SelectedTool is { } tool)
			{	BendSetup.ReplaceTools(tech, mounts, tool);
				tech.UndoMark(4900);
			}
		};

		/// <summary>Hub.Edit of (mount, EGTag.Inventory): the brake's tools of the mount's kind, the mount's tool selected, with
		/// their priority; a tool with no stock is given a piece as long as the table (Ctrl: its stock taken away)</summary>
		public static bool EditInventory(object doc)
		{
			if (doc is not Tuple<BendMount, EGTag> { Item2: EGTag.Inventory } t || t.Item1.Setup?.Owner is not { } tech) return false;
			var bm = tech.BMachine;
			var win = new BToolDlg(EGTag.Inventory.XL(), [.. tech.Inventory.Tools.Where(a => a.Kind == t.Item1.Tool.Kind)
									.Select(a => new BToolPanel.Item(a) { IsSelected = a == t.Item1.Tool })], true);
			win.Panel.InventoryAdder = (tool, add) => { if (add) tool.Stock[(int)bm.TableLength] = 1; else tool.Stock.Clear(); };
			BA.RunDialog(win);
			tech.RedoInventoryCheck();
			return true;
		}
	}
}
