namespace Flux
{
    public static partial class Hub
    {
        /// <summary>Edits the object's properties in its panel, shown as a dialog; returns when the dialog is closed</summary>
        public static void EditModal(object obj)
        {
            var globs = Glob.GetFor(obj);
            var glob = globs.Count == 1 ? globs[0] : new ConcatGlob(globs);
            BA.RunDialog(new GlobDlg(glob, obj.GetType().XL()));
        }
    }
}
