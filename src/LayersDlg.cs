/*
 * Opens a modal editor for a drawing's layers, with a LayersTable for the edits and a bottom bar
 * of actions. The unused list is taken once, at construction, from the layers of the drawing's
 * top-level entities. The context menu on the link either stores the current layers as the default
 * layers in the settings or merges the non-normal layer uses into the settings' layer use list.
 * Both menu actions save the settings.
 */
using System.Text.RegularExpressions;
using System.Windows;

namespace Flux;
class LayersDlg : FXWindow {
	readonly Drawing2 mDwg;
	readonly List<Layer2> mUnused;
	readonly LayersTable mTable;

	internal LayersDlg(Drawing2 dwg) {
		mDwg = dwg;
		Init("Ebenen", EFlag.PosMemo | EFlag.SizeMemo | EFlag.Resizeable | EFlag.CloseOnEsc | EFlag.Modal, null, 4895);

		{ // Unused Layer Mgmt
			var set = new HashSet<Layer2>();
			mDwg.Entities.ForEach(a => set.Add(a.Layer));
			// This is a snapshot, so layers assigned or added after the dialog opens do not change
			// what the purge removes.
			mUnused = [.. mDwg.Layers.Where(a => !set.Contains(a))];
			var dp = new System.Windows.Controls.DockPanel() { LastChildFill = false, Margin = new(12, 0, 12, 12) };
			Panel.Add(dp, System.Windows.Controls.Dock.Bottom);

			var b = MakeButton("Neu");
			dp.Add(b.SetMinWidth(90), System.Windows.Controls.Dock.Left);
			b.Click += OnAdd;

			b = MakeButton("Nicht verwendete löschen");
			dp.Add(b.SetMinWidth(90).SetMargin(8, 0, 0, 0), System.Windows.Controls.Dock.Left);
			b.Click += OnPurgeUnused;

			var label = new System.Windows.Controls.TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new(8, 0, 0, 0) };
			label.Inlines.Add(new System.Windows.Documents.Run("•"));
			var hlink = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run("Ebenenliste"));
			label.Inlines.Add(hlink);
			hlink.ContextMenu = new System.Windows.Controls.ContextMenu();
			System.Windows.Controls.MenuItem item = new() { Header = "Default" };
			item.Click += OnDefault; hlink.ContextMenu.Items.Add(item);
			item = new() { Header = "Speichern" };
			item.Click += OnSave; hlink.ContextMenu.Items.Add(item);
			// A left click on the link opens its context menu, so both menu actions are reached
			// without a right click.
			hlink.Click += (a, b) => hlink.ContextMenu.IsOpen = true;
			dp.Add(label, System.Windows.Controls.Dock.Right);
		}

		mTable = new(mDwg);
		Panel.Add(new System.Windows.Controls.Border { Child = mTable, Background = FBrush.CtrlBgrd, BorderBrush = FBrush.CtrlBorder, BorderThickness = new(1), SnapsToDevicePixels = true, Margin = new(12, 0, 12, 12) }, System.Windows.Controls.Dock.Top);
		Panel.Add(new System.Windows.Controls.Border());
	}

	void OnPurgeUnused(object sender, RoutedEventArgs e) {
		mDwg.Layers.RemoveIf(a => mUnused.Contains(a));
		// The table holds the same layer list, so it only has to render again to drop the removed
		// rows.
		mTable.Refresh();
		if (sender is System.Windows.Controls.Button btn) btn.IsEnabled = false;
	}

	void OnAdd(object sender, RoutedEventArgs e) => mTable.AddNewLayer();

	void OnDefault(object sender, RoutedEventArgs e) {
		// Each layer goes through BA.Clone before the array replaces the default layers in the
		// settings.
		var arr = mDwg.Layers.Select(BA.Clone<Layer2>).ToArray();
		FX.Settings.Dwg.Layers.DwgLayers = arr;
		FX.SaveSettings();
	}

	void OnSave(object sender, RoutedEventArgs e) {
		var uses = FX.IO.LayerUses.ToList();
		bool dirty = false;
		List<string> replace = [];

		// Only layers with a special use are matched against the use list, and normal layers are
		// ignored.
		foreach (var layer in mDwg.Layers.Where(a => a.Use != Layer2.EUse.Normal)) {
			bool found = false;
			var name = layer.Name;
			try { // TXTBEND-2348 Drawing layer recognition should happen independent from color
				// If the name has no second part after '_', or building a Color32 from it throws,
				// the catch keeps the full name for matching.
				var split = name.Split('_');
				new Color32(split[1]);
				name = split[0]; // TXTBEND-2348: The part before underscore is used as match to config layer (e.g. SymmetrieLinie_255_0_0 -> SymmetrieLinie === SymmetrieLinie)
			} catch { }
			foreach (var use in uses) {
				// An entry matches by case-insensitive name or by its wildcard regex, but only
				// counts when the colour is equal too. A name match with another colour is treated
				// as not found, so a new entry is added.
				if (name.EqualsIC(use.Name) || Regex.IsMatch(name, use.RegExpForWildcard)) {
					if (layer.Color == use.Color) {
						found = true;
						if (use.Use == layer.Use) break;
						// The name and colour match but the use differs, so the layer is marked
						// found and reported instead of being added.
						replace.Add(name); break; // layer exist but has different type
					}
				}
			}
			// The new entry takes the stripped name, so later imports match on the name part
			// before the colour.
			if (!found) {
				uses.Add(new() { Name = name, Use = layer.Use, Color = layer.Color });
				dirty = true;
			}
		}
		if (replace.Count > 0) FX.Out(EOut.Error, $"Ebenen ({replace.ToCSV(",", "'")}) welche nicht gespeichert wurden, weil eine andere Nutzung über die Farbe gefunden wurde. TUBE unterscheidet die Ebeneninformationen nach Farbe und Name.");
		if (dirty) {
			// The settings are written only when an entry was appended; reported conflicts alone
			// save nothing.
			FX.IO.LayerUses = [.. uses];
			FX.SaveSettings();
			FX.Out(EOut.Success, "Ebeneninformation wurde gespeichert. GEO-Import erstellte Ebenen werden bei bekannten Namen oder vordefinierten Ebenen den entsprechenden Nutzungen zugeordnet");
		}
	}
}
