/*
 * Creates a new laser database page from an existing one. The dialog opens filled with the
 * reference page's values and validates edits as the text changes. On OK it builds a copy with the
 * book's next page id and the edited fields, appends it to the same book's Pages and exposes it
 * through Page. Process options appear as one checkbox per enum value and are combined back into
 * flags.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;


namespace Flux
{
    public partial class ClonePageDlg : Window
    {
        public ClonePageDlg(LaserDBPage page)
        {
            InitializeComponent();
            mRefPage = page;
            SetUIStrings();
            Background = FBrush.DlgBgrd;
            this.SetFont(Theme.EFont.Dialog);
            cCaption.SetFont(Theme.EFont.DialogCaption);
            cCloseBtn.SetTooltip(175 /*"Close"*/).Child = (UIElement)UI.Icon("cancel");
            Owner = BA.MainWin;
            DataContext = this;
            SetMaterialCombo();
            // Thickness is shown scaled to the display unit, and cOK_Click divides by the same
            // scale to store it back in page units.
            cThickness.Text = (mRefPage.Thickness * UI.UnitScale).ToS(3);
            SetTreatmentCombo();
            SetFilmCombo();
            SetGasCombo();
            SetProcessTypeCombo();
            cFocalLength.Text = mRefPage.FocalLength.ToS();
            SetLenseCombo();
            SetProcessOptionCombo();
            MouseLeftButtonDown += (s, e) => this.SafeDragMove();
            cNCName.Focus();
            cNCName.ToolTip = 9035 /*The name of NC data for laser machine.*/.XL();
        }
        LaserDBPage mRefPage;
        public LaserDBPage Page { get; private set; }
        public string Unit => UI.UnitName;
        internal bool Run() => BA.RunDialog(this);
        void cCloseBtn_MouseDown(object sender, MouseButtonEventArgs e) => Close();
        void cOK_Click(object sender, RoutedEventArgs e)
        {
            var book = mRefPage.Owner;
            // The enum casts take the selected index as the enum value, so they rely on the combo
            // items being listed in value order from zero.
            Page = mRefPage.WithOptions(book.GetNextPageId(),
                book, cNCName.Text, Material.Find(cMaterial.Text, true),
                cThickness.Text.ToFloat(0f) / (float)UI.UnitScale, (Sheaf.ETreatment)cTreatment.SelectedIndex,
                (Sheaf.EFilm)cFilm.SelectedIndex, (EGasTypes)cGas.SelectedIndex,
                (ELaserProcessTypes)cProcessType.SelectedIndex,
                cFocalLength.Text.ToFloat(0f), cLense.Text, GetProcOptions());
            // The new page is added straight into the reference page's own book.
            book.Pages.Add(Page);
            DialogResult = true;             
        }
        private ELaserProcessOptions GetProcOptions()
        {
            // With no box checked the result stays None. Otherwise the enum value of each checked
            // box, kept in its Tag, is OR-ed in, so CutBevel checked alone gives CutBevel.
            var opts = ELaserProcessOptions.None;
            foreach (var item in cProcOption.Items.Cast<ListBoxItem>())
            {
                if (item.Content is CheckBox cb && cb.IsChecked!.Value)
                {
                    opts |= (ELaserProcessOptions)cb.Tag;
                }
            }
            return opts;
        }
        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // When the machine flag tested here is set, the NC name must be 1 to 24 characters: an
            // uppercase letter or digit followed by up to 23 uppercase letters, digits or hyphens,
            // so "AB-12" passes and "ab-12" fails. Thickness and focal length must parse as
            // floats, and the lens must not be blank. Because && stops at the first failure, later
            // controls keep their previous background until the earlier ones are valid.
            cOK.IsEnabled = SetOK(cNCName, mRefPage.Owner!.Machine!.IsTrumpfLaser ? Regex.IsMatch(cNCName.Text, @"^[A-Z0-9]([A-Z0-9\-]{0,23})$") : true)
                         && SetOK(cThickness, BA.TryParse(cThickness.Text, out float thickness))
                         && SetOK(cLense, !cLense.Text.IsBlank())
                         && SetOK(cFocalLength, BA.TryParse(cFocalLength.Text, out float _));
        }
        private void SetFilmCombo()
        {
            cFilm.ItemsSource = FX.GetEnumNames(typeof(Sheaf.EFilm));
            cFilm.SelectedItem = mRefPage.Film.XL();
        }
        private void SetGasCombo()
        {
            cGas.ItemsSource = FX.GetEnumNames(typeof(EGasTypes));
            cGas.SelectedItem = mRefPage.GasType.XL();
        }
        private void SetLenseCombo()
        {
            // Offers every distinct lens name already used by pages in the same book.
            cLense.ItemsSource = (from a in mRefPage.Owner.Pages select a.Lense).Distinct();
            cLense.SelectedItem = mRefPage.Lense;
        }
        private void SetMaterialCombo()
        {
            // Falls back to all materials when the book is absent or lists no supported materials,
            // then offers every alternative name of each, sorted.
            cMaterial.ItemsSource = (mRefPage.Owner?.SupportedMaterial ?? Material.All).SelectMany(a=>a.AltNames).Sorted();
            cMaterial.SelectedItem = mRefPage.Material;
        }
        // Returns 'ok', thus can be used as a predicate.
        private bool SetOK(Control control, bool ok)
        {
            var bgrd = ok ? Brushes.White : FBrush.CtrlErrBgrd;
            if (control is ComboBox cb)
            {
                // An editable ComboBox shows its text in the template part PART_EditableTextBox,
                // so that part's parent Border is recoloured. If the part is missing or its parent
                // is not a Border, the combo is left as it is.
                if (cb.Template.FindName("PART_EditableTextBox", cb) is TextBox tb
                 && tb.Parent is Border border)
                {
                    border.Background = bgrd;
                }
            }
            else
            {            
                control.Background = bgrd;
            }
            return ok;
        }
        private void SetProcessOptionCombo()
        {
            foreach (var opt in Enum.GetValues<ELaserProcessOptions>())
            {
                // HasFlag(None) is true for any value, so None is checked only when the page has
                // no options. A page with CutBevel checks CutBevel but not None, while a page with
                // no options checks None.
                var cb = new CheckBox()
                {
                    Tag = opt,
                    Content = opt.XL(),
                    IsChecked = (mRefPage.ProcOptions > 0 && opt == ELaserProcessOptions.None) 
                                                          ? false
                                                          : (mRefPage.ProcOptions.HasFlag(opt))
                };
                cProcOption.Items.Add(new ListBoxItem() { Content = cb });
            }
        }
        private void SetProcessTypeCombo()
        {
            cProcessType.ItemsSource = FX.GetEnumNames(typeof(ELaserProcessTypes));
            cProcessType.SelectedItem = mRefPage.ProcType.XL();
        }
        private void SetTreatmentCombo()
        {
            cTreatment.ItemsSource = FX.GetEnumNames(typeof(Sheaf.ETreatment));
            cTreatment.SelectedItem = mRefPage.SurfaceTreatment.XL();
        }
        void SetUIStrings() => UI.TranslateCtrls(this, nameof(ClonePageDlg));
    }
}
