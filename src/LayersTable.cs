/*
 * Binds a list of layers to a five-column table. Get and Set map a column index through ECol, so
 * ECol, mTypes, ColName and ColWidth must stay in the same order. Built from a drawing, edits to
 * colour, line type, visibility or use also update that drawing's entities or bounds. Built from a
 * bare list, mDwg is null and those updates are skipped.
 */
using System.Windows;

namespace Flux; sealed class LayersTable : FTable {
	enum ECol { Name, Color, Linetype, Visible, Use }
	readonly IList<Layer2> mLayers;
	readonly Drawing2? mDwg;
	/// <summary>
	/// Same order as ECol: Name, Color, Linetype, Visible, Use.
	/// </summary>
	readonly EType[] mTypes = [EType.Text, EType.Custom, EType.Custom, EType.Checkbox, EType.Enumeration];
	public LayersTable(Drawing2 dwg) { mLayers = (mDwg = dwg).Layers; Render(-1); }
	public LayersTable(IList<Layer2> layers) { mLayers = layers; Render(-1); }

	public IEnumerable<Layer2> Layers { get => mLayers; }

	public void AddNewLayer() {
		// Takes the smallest positive number not already used as a name. With layers "1", "2" and
		// "Kontur" the new layer is "3". Render then selects the new last row.
		for (int i = 1; i < int.MaxValue; i++) {
			var name = i.ToString();
			if (!mLayers.Any(a => a.Name == name)) { mLayers.Add(new Layer2(name, Color32.Black, ELType.Normal, Layer2.EUse.Normal)); break; }
		}
		Render(mLayers.Count - 1);
		RaiseModifiedEvent();
	}

	public void DeleteLayer() {
		int i = Row;
		if (i >= 0 && i < mLayers.Count) {
			// Deleting the last row moves the selection up one, and an empty list gives -1.
			mLayers.RemoveAt(i); if (i >= mLayers.Count) i = mLayers.Count - 1;
			Render(i);
			RaiseModifiedEvent();
		}
	}

	public void Refresh() => Render(-1);

	protected override int Rows => mLayers.Count;
	protected override string[] ColName => "60 Name #Ebenen,20 Farbe,20 Strich,20 Sichtbar,30 Nutzung".XLSplit();
	protected override double[] ColWidth => [60, 20, 20, 20, 30];
	protected override EType[] ColType => mTypes;

	protected override object? Get(int row, int col) {
		var layer = mLayers[row];
		object? value;
		switch ((ECol) col) {
			case ECol.Name: value = layer.Name; break;
			case ECol.Color: value = layer.Color; break;
			case ECol.Linetype: value = layer.LineType; break;
			case ECol.Visible: value = layer.Visible; break;
			case ECol.Use: value = layer.Use; break;
			default: value = null; break;
		}
		return value;
	}

	protected override bool Set(int row, int col, object? value) {
		var layer = mLayers[row];
		bool rRedrawEntities = false;
		switch ((ECol) col) {
			case ECol.Name: layer.Name = (string) value!; break;
			case ECol.Color: layer.Color = (Color32) value!; rRedrawEntities = true; break;
			case ECol.Linetype: layer.LineType = (ELType) value!; rRedrawEntities = true; break;
			// Visibility does not redraw; it fires a Layer property change on each entity on that
			// layer.
			case ECol.Visible: layer.Visible = (bool) value!; mDwg?.Entities.Where(a => a.Layer == layer).ForEach(a => a.PFire(EProp.Layer)); break;
			case ECol.Use: layer.Use = (Layer2.EUse) value!; mDwg?.BoundDirty(); break; // update dxf header bounds 
		}
		// Only colour and line type changes set the flag; name changes touch no entity.
		if (rRedrawEntities) mDwg?.Entities.Where(a => a.Layer == layer).ForEach(a => a.Redraw());
		// Every column is accepted, including unknown ones, which change nothing.
		return true;
	}
}
