/*
 * Displays one laser page as read-only text fields plus two ConditionsTable tabs, one for cut
 * conditions and one for pierce conditions. Buttons clone the page, edit its settings, or restore
 * it from the factory database. As an ISheafEditFilter, it supplies value lists for the pierce
 * index settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Flux
{
	/// <summary>
	/// Interaction logic for LaserPageView.xaml
	/// </summary>
	public partial class LaserPageView : UserControl, ISheafEditFilter
	{
		public readonly LaserDBPage Page;
		/// <summary>
		/// The factory book is loaded on the first restore and reused for later restores.
		/// </summary>
		LaserDBBook _factoryDB;
		public LaserPageView(LaserDBPage page)
		{
			InitializeComponent();
			Page = page;
			InIt();
		}

		void InIt()
		{
			UI.TranslateCtrls(this, "LaserPageView");
			cCutCondsTab.Header = 6041.XL();
			cPierceCondsTab.Header = 6042.XL();
			cMaterial.Text = Page.Material;
			cThickness.Text = Page.Thickness.WithUnit();
			cFilm.Text = Page.Film.XL();
			cSurface.Text = Page.SurfaceTreatment.XL();
			cGas.Text = Page.GasType.XL();
			cProcess.Text = Page.ProcType.XL();
			cNCName.Text = Page.PageName;
			cRemarks.Text = Page.Remarks;
			cFocalLength.Text = Page.FocalLength.ToS();
			PopulateConditions();
		}

		void PopulateConditions()
		{
			var margin = new Thickness(6.0);
			// The false and true flags choose the cut table and the pierce table.
			cCutCondsTab.Content = new ConditionsTable(this, false) { Margin = margin };
			cPierceCondsTab.Content = new ConditionsTable(this, true) { Margin = margin };
		}

		private void cCloneBtn_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new ClonePageDlg(Page);
			// A cancelled dialog changes nothing. Otherwise the host editor rebuilds its tree with
			// the clone selected.
			if (!dlg.Run())
				return;
			(Window.GetWindow(this) as LaserDBEditor).Refresh(dlg.Page);
		}

		void CSettingsBtn_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			var se = new SheafEdit(new LaserDBPageSettings(Page), 6049, Page.PageName, this, SheafEdit.ESpActions.None, false);
			se.Run();
			// After editing, the page is rebased against the owner's dictionary, and an emptied
			// dictionary is stored as null.
			Sheaf.Rebase(new SheafHolder("", Page.Owner.SHDict), Page);
			if (Page.SHDict?.Count == 0) Page.SHDict = null;
		}

		void CRestoreBtn_Click(object sender, RoutedEventArgs e)
		{
			if (_factoryDB == null)
				_factoryDB = LaserDBBook.GetFactoryDB(Page.Owner.MacId.ToInt());
			// When the factory database has no page with the same Id, the restore does nothing.
			var factoryPage = _factoryDB.Pages.FirstOrDefault(a => a.Id == Page.Id);
			if (factoryPage != null)
			{
				// A null changeset is reported as a failure. Otherwise the user must confirm
				// before the changes are applied and the tables are rebuilt to show the restored
				// values.
				var snap = LaserDBBook.LaserPageChangeset.Create(Page, factoryPage);
				if (snap != null)
				{
					var ans = MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultYes, 6133.XL(), 6134.XL(Page.PageName));
					if (ans == MsgBox.EResult.Yes)
					{
						snap.Apply(Page);
						PopulateConditions();
						FX.Out(EOut.Success, 6131, Page.PageName);
					}
				}
				else
				{
					FX.Out(EOut.Failure, 6132, Page.PageName);
				}
			}
		}

		public Sheaf.EState GetState(SH sh, string path)
		{
			// Reports state 0 for every setting.
			return 0;
		}

		public List<object> GetValues(SH sh)
		{
			// Only the two pierce index settings get a list, made of the machine's pierce entries.
			// Every other setting, or a machine without a Cut, gets null.
			if (sh == SH.pierceBegIdx || sh == SH.pierceEndIdx)
				if (Page.Owner.Machine.Cut != null)
					return Page.Owner.Machine.Cut.Pierces.OfType<object>().ToList();
			return null;
		}
	} //class
}
