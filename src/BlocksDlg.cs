/*
 * Shows a modal tree of how a drawing's blocks are inserted. Under the root it lists each named
 * block inserted at top level, and under each block the blocks its own entities insert,
 * recursively. Blocks that no insert or dimension reaches, directly or through other blocks,
 * follow as grey top-level rows, and a button can delete them. Selecting a row selects every
 * insert of that block at any depth, and closing the dialog clears that selection.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Flux; class BlocksDlg : FXWindow {
	readonly Drawing2 mDwg;
	/// <summary>
	/// Filled once by GatherUsedBlocks in the constructor and never updated, so the purge button
	/// acts on the state the dialog opened with.
	/// </summary>
	readonly HashSet<Block2> mUsedBlocks = []; // all onces use in entities or dims

	internal BlocksDlg(Drawing2 dwg) {
		mDwg = dwg;
		Init("Blöcke und Stile", EFlag.PosMemo | EFlag.SizeMemo | EFlag.Resizeable | EFlag.CloseOnEsc | EFlag.Modal, null, 4894);
		var tv = MakeTreeView(); tv.SelectedItemChanged += OnTreeSelectionChanged;

		var root = new TreeViewItem { Header = "Zeichnung", IsExpanded = true };
		tv.Items.Add(root);
		Add(root.Items, dwg.Entities);

		// GatherUsedBlocks must run before the loop, because the loop tests each block against the
		// set it fills.
		bool unused = false; GatherUsedBlocks(dwg.Entities);
		foreach (var block in mDwg.Blocks) {
			if (!mUsedBlocks.Contains(block)) {
				tv.Items.Add(new TreeViewItem { Header = MakeTextBlock(block, 0, false) });
				unused = true;
			}
		}
		if (unused) {
			var dp = new System.Windows.Controls.DockPanel() { LastChildFill = false };
			Panel.Add(dp, System.Windows.Controls.Dock.Bottom);
			var b = MakeButton("Nicht verwendete löschen");
			dp.Add(b, System.Windows.Controls.Dock.Left); b.MinWidth = 120;
			b.Click += OnPurgeUnused;
		}

		Panel.Children.Add(tv);
		Closed += (_, _) => GetInserts(mDwg.Entities).ForEach(c => c.IsSelected = false);
	}

	static void Add(System.Collections.IList items, IEnumerable<Entity2> ents) {
		var todo = new HashSet<Block2>();
		var list = ents.OfType<E2Insert>().ToList();
		foreach (var ins in list) {
			// Blank names and names starting with '*' get no row. HashSet.Add lets only the first
			// insert of a block through, so three inserts of block A give one row "A • n • (3X)".
			if (!string.IsNullOrWhiteSpace(ins.BlockName) && ins.BlockName[0] != '*' && todo.Add(ins.Block)) {
				int repeats = list.Count(a => a.Block == ins.Block);
				var item = new TreeViewItem { Header = MakeTextBlock(ins.Block, repeats, true), Tag = ins.Block, IsExpanded = true };
				items.Add(item);
				Add(item.Items, ins.Block.Entities);
			}
		}
	}

	void GatherUsedBlocks(IEnumerable<Entity2> ents) {
		foreach (var e in ents) {
			// Add returns false for a block already seen, so each block's entities are walked only
			// once, even when several paths reach it.
			if (e is E2Insert ins && mUsedBlocks.Add(ins.Block))
				GatherUsedBlocks(ins.Block.Entities);
			if (e is E2Dimension dim && mUsedBlocks.Add(dim.Block!))
				GatherUsedBlocks(dim.Block!.Entities);
		}
	}

	/// <summary>
	/// Yields inserts depth first along every path, so the inner inserts of a block placed twice
	/// are yielded twice.
	/// </summary>
	static IEnumerable<E2Insert> GetInserts(IEnumerable<Entity2> ents) {
		foreach (var ins in ents.OfType<E2Insert>()) {
			yield return ins;
			foreach (var x in GetInserts(ins.Block.Entities))
				yield return x;
		}
	}

	static System.Windows.Controls.TextBlock MakeTextBlock(Block2 block, int repeats, bool used) {
		// For a block with 5 entities and 3 repeats this gives "Name • 5 • (3X)"; unused rows pass
		// 0 repeats and get no count suffix.
		string s = $"{block.Name} {'•'} {block.Entities.Count}";
		if (repeats > 1) s += $" • ({repeats}X)";
		var a = new System.Windows.Controls.TextBlock() { Text = s };
		if (!used) a.Foreground = Brushes.Gray;
		return a;
	}

	void OnPurgeUnused(object sender, System.Windows.RoutedEventArgs e) {
		mDwg.Blocks.RemoveIf(a => !mUsedBlocks.Contains(a));
		// The used set never changes, so a second purge could remove nothing.
		if (sender is System.Windows.Controls.Button btn) btn.IsEnabled = false;
	}

	void OnTreeSelectionChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e) {
		Block2? selBlock = null;
		var tv = (System.Windows.Controls.TreeView) sender; // e.NewValue isnt updated
		// The root and the unused rows have no Tag, so selecting them leaves selBlock null and
		// deselects every insert.
		if (tv.SelectedItem is System.Windows.Controls.TreeViewItem tvi) selBlock = tvi.Tag as Block2;
		GetInserts(mDwg.Entities).ForEach(a => a.IsSelected = a.Block == selBlock);
	}
}
