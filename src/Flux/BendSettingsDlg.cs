/*
 * Shows a modal, resizable settings dialog for a bend tech: a table built over the tech's sheet,
 * with a check box above it that turns the table's EditAllRows on and off.
 */
namespace Flux;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

public class BendSettingsDlg : FXWindow {
	private readonly CheckBox mAll;

// Await
public static	void	Run(BendTech tech) {
	// With no valid ops, only a caption message appears and no dialog opens.
	if (tech.ValidOps.Any() != true) {
		FX.Out(EOut.Caption, 748);
		return;
		}
	BA.RunDialog(new BendSettingsDlg(tech));
	}

// Implementation
private	BendSettingsDlg(BendTech tech) {
	this.mAll = new() {
		Content = 612.XL(), Margin = new(12,3,0,3), HorizontalAlignment = HorizontalAlignment.Left
		};

	{ Init(611.XL(), EFlag.PosMemo | EFlag.SizeMemo | EFlag.Resizeable | EFlag.CloseOnEsc | EFlag.Modal);
	  FXRotTable table = new (new BSheet(tech)) {
		Margin = Geo.Thk(12,6,12,6)
		};
	  mAll.Checked   += (_, _) => table.EditAllRows = true;
	  mAll.Unchecked += (_, _) => table.EditAllRows = false;
	  Panel.Add(mAll, Dock.Top);
	  Panel.Add(table, Dock.Top);
 	  }
	mAll.Focus();
	}
protected override void	OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e) {
	// F5 flips the check box, and its Checked/Unchecked handlers then set EditAllRows; an unset
	// state counts as unchecked.
	if (e.Key == System.Windows.Input.Key.F5)
		mAll.IsChecked = !(mAll.IsChecked ?? false);
	}
}
