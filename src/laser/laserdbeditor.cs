/*
 * Shows a window that lists the allowed pages of the machine's laser database book in a tree
 * grouped by material, beside a splitter panel that shows the selected page. Selecting a page item
 * replaces the panel content with a new LaserPageView. Refresh rebuilds the tree around a given
 * page, and closing the window saves the book that owns the config's page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;

namespace Flux
{
	public class LaserDBEditor : FXWindow
	{
		CutConfig mConfig;
		LaserDBBook mBook;
		TreeView mMaterialTree;
		ContentControl mPagePanel;
		public LaserDBEditor(CutConfig config, bool iNeedResult = false)
		{
			// The result flags are added only when the caller asks for a result.
			Init(6040.XL(), EFlag.Size | (iNeedResult ? (EFlag.NeedResult | EFlag.SimpleResult) : 0));
			mConfig = config;
			mBook = LaserDBBook.Get(config.Machine.Id);
			mPagePanel = new ContentControl();
			InitMatlTree(mConfig.LaserPage);
			var grid = UI.MakeGridWithSplitter(mMaterialTree, mPagePanel, "LaserDBEditor");
			Panel.Add(grid);
			Closing += (a, b) => {
				config.LaserPage.Owner.Save();
			};
		}

		void InitMatlTree(LaserDBPage page)
		{
			// The handler is removed from the old tree before it is replaced, so that tree no
			// longer drives the panel.
			if (mMaterialTree != null)
				mMaterialTree.SelectedItemChanged -= TreeSelectionChanged;
			mMaterialTree = MakeMatlTree(page);
			mMaterialTree.SelectedItemChanged += TreeSelectionChanged;
			// Shows the given page, or the first allowed page when none is given.
			mPagePanel.Content = new LaserPageView(page ?? mBook.AllowedPages.First());
		}

		TreeView MakeMatlTree(LaserDBPage selectedPage)
		{
			// Holds the material of the group currently being filled.
			var str = "";
			// Sorting by material first keeps each material's pages together. The loop relies on
			// this, because it starts a new group only when the material changes from the previous
			// page. For example, the order A, A, B yields two groups.
			var sortPages = mBook.AllowedPages.OrderBy(a => a.Material).ThenBy(a => a.Thickness).ThenBy(a => a.GasType).ThenBy(a => a.ProcType).ToList();
			var tree = MakeTreeView();
			TreeViewItem grp = null;
			var selectedMat = selectedPage.Material;
			foreach (var pag in sortPages)
			{
				if (pag.Material != str)
				{
					grp = new TreeViewItem() {
						Header = str = pag.Material,
						IsExpanded = str == selectedMat
					};
					tree.Items.Add(grp);
				}
				var thicknessName = pag.Thickness.WithUnit();
				if (!string.IsNullOrWhiteSpace(pag.PageName))
					thicknessName += $" ({pag.PageName})";
				var itm = new TreeViewItem() { Header = thicknessName, Tag = pag };
				grp.Items.Add(itm);
				// Selects and scrolls to the page that matches the given page's material and Id.
				if (str == selectedMat && pag.Id == selectedPage.Id)
				{
					itm.IsSelected = true;
					itm.BringIntoView();
				}
			}
			return tree;
		}

		public void Refresh(LaserDBPage page)
		{
			// Takes the first Grid in the panel as the splitter grid and puts the new tree at
			// index 0 of its children.
			var grid = Panel.Children.OfType<Grid>().First();
			grid.Children.Remove(mMaterialTree);
			InitMatlTree(page);
			grid.Children.Insert(0, mMaterialTree);
		}

		void TreeSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			var tvit = mMaterialTree.SelectedItem as TreeViewItem;
			// Material group items carry no page in Tag, so selecting one clears the panel.
			if (tvit == null || tvit.Tag as LaserDBPage == null)
			{
				mPagePanel.Content = null;
				return;
			}
			var page = tvit.Tag as LaserDBPage;
			mPagePanel.Content = new LaserPageView(page);
		}
	} //class

}
