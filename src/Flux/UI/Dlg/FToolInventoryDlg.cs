/*
 * A modal dialog that lists the fold tool files of one tool type and edits which of them a machine
 * uses, plus a per-tool quantity and availability. Refresh builds the list from the "ftool:"
 * .tdata files whose name starts with the chosen type, putting the names stored in the machine
 * config first and marking them active. A click on an unselected item only selects it and loads
 * the quantity panel; a click on the selected item changes the config, either replacing the single
 * tool for that slot or toggling membership in a list. Config changes raise mDirty, and OnClosing
 * writes the machine settings only when mDirty is nonzero; quantities are saved separately when
 * mInventoryChanged is set. The chosen type and zoom are static, so they carry over to the next
 * opening.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO.Compression;
using Flux.Internal;

namespace Flux;

[PStatic]
public class FToolInventoryDlg : FXWindow {

    /// <summary>
    /// The combo box index is cast straight to this enum, so the order matters: users outside admin
    /// mode see only the first four values (ENW, ZBW, LSUP, GRP).
    /// </summary>
    internal enum EFToolType
    {
        ENW,
        ZBW,
        LSUP,
        GRP,
        OBW,
        UBW,
        BH,
        LBH,
        CF
    }

    /// <summary>
    /// Also set by AddTool, so after an import the dialog opens on the imported tool's type.
    /// </summary>
    [PStatic]
    internal static EFToolType sToolType = EFToolType.ENW;
    [PStatic]
    static double sScale = 0.75;
    /// <summary>
    /// Set by QtyChanged; makes OnClosing call SaveToolInventory, independently of mDirty.
    /// </summary>
    bool mInventoryChanged = false;
    FoldMachine mMC;
    FToolList mList;
    /// <summary>
    /// Rebuilt by each Refresh. Every entry is an FToolItem, and OnToggle's index n refers to this
    /// list.
    /// </summary>
    List<FrameworkElement> mItems;
    TextBlock mStatus = new TextBlock();
    ComboBox mToolType = new ComboBox() { MinWidth = 120, VerticalAlignment = VerticalAlignment.Center, Margin = Geo.Thk(0, 0, 12, 0) };
    Slider mScale = new Slider() { Minimum = 0.25, Maximum = 1.5, Value = sScale, VerticalAlignment = VerticalAlignment.Center, Width = 120 };
    FQtyPanel mQtyPanel;
    /// <summary>
    /// Highest change level seen: OnSequenceChanged and OnAddTool give 1, and replacing a
    /// single-slot tool gives 2. Math.Max keeps the value from dropping, and any nonzero value
    /// makes OnClosing rewrite the machine settings.
    /// </summary>
    int mDirty;

    FToolInventoryDlg(FoldMachine fmc) {
        mMC = fmc;
        MinWidth = 550;
        MinHeight = 250;
        BHub.ClearSelection();
        mList = new FToolList(this) { Margin = Geo.Thk(8), Scaling = sScale };
        Init(364.XL(), EFlag.PosMemo | EFlag.SizeMemo | EFlag.Resizeable | EFlag.Translucent | EFlag.CloseOnEsc | EFlag.Modal);
        if (BA.BoostCmd.EqualsIC("DATAMANAGEMENT"))
            Background = FBrush.DlgBgrd;

        StackPanel p = new StackPanel() { Orientation = Orientation.Horizontal, Margin = Geo.Thk(10, 0, 10, 10) };
        p.Add(MakeLabel(212)).Add(mToolType).Add(MakeLabel(213)).Add(mScale);
        Button addButton = new Button { Content = 215.XL(), Width = 100, Background = Color32.Gray(232).ToBrush(), BorderBrush = Color32.Gray(172).ToBrush(), Margin = Geo.Thk(10, 0, 0, 0) };
        addButton.Click += OnAddTool;
        p.Add(addButton);
        List<string> tooltypes = new List<string>();
        // Admin mode offers indices 0 to 8, which is every type; otherwise it offers 0 to 3.
        for (int i = 0; i <= (FX.AdminMode ? 8 : 3); i++)
            tooltypes.Add(((EFToolType)i).XL());
        mToolType.ItemsSource = tooltypes;
        // A type remembered from an admin session can lie past the shorter list. For example, BH
        // is 6 while the list holds 4 entries, so it falls back to ENW to keep SelectedIndex
        // valid.
        if (sToolType >= (EFToolType)tooltypes.Count)
            sToolType = EFToolType.ENW;
        mToolType.SelectedIndex = (int)sToolType;
        mToolType.SelectionChanged += (s, e) => {
            sToolType = (EFToolType)mToolType.SelectedIndex;
            // Drops the quantity of the previously selected tool before the list is rebuilt for
            // the new type.
            mQtyPanel.Qty = null;
            Refresh();
        };
        mScale.Value = sScale;
        mScale.ValueChanged += (s, e) => {
            mList.Scaling = sScale = mScale.Value;
        };

        Panel.Add(mStatus, Dock.Bottom);
        Panel.Add(p, Dock.Top);
        Panel.Add(mQtyPanel = new FQtyPanel(this, mMC), Dock.Right);
        Panel.Children.Add(mList);
        Closing += OnClosing;
        Refresh();
    }

    /// <summary>Copy tool to /FoldTools/ in the data folder.</summary>
    private static bool AddTool(string file) {
        // The file must open as a zip holding data.ini with a Class starting with "Fold-", and
        // also profile.dxf. Any missing part or exception returns false before anything is copied.
        try {
            using FileStream zs = File.OpenRead(file);
            using ZipArchive z = new ZipArchive(zs, ZipArchiveMode.Read);
            IniFile ini = z.GetIni("data.ini", "Data");
            if (ini == null)
                return false;
            string g = ini.GetS("Class");
            if (!g.StartsWith("Fold-"))
                return false;
            Drawing2 d = z.GetDrawing("profile.dxf", null);
            if (d == null)
                return false;
            // The text after "Fold-" is matched case-insensitively. For example, "Fold-zbw"
            // selects ZBW. An unknown suffix leaves sToolType unchanged, but the file is still
            // copied.
            if (Enum.TryParse(g[5..], true, out EFToolType type))
                sToolType = type;
            string dir = Path.Combine(FX.DataDir, "FoldTools", Path.GetFileName(file));
            Directory.CreateDirectory(Path.GetDirectoryName(dir));
            File.Copy(file, dir, true);
        }
        catch (Exception) {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Copies the quantity panel's Available flag onto the selected item. The config list is
    /// recomputed only when the flag actually differs.
    /// </summary>
    public void ToggleAvailability() {
        var selectedTool = mItems.Cast<FToolItem>().FirstOrDefault(a => a.Selected);
        
        if (selectedTool is not null && (selectedTool.Active != mQtyPanel.Available)) {
            selectedTool.Active = mQtyPanel.Available;
            OnSequenceChanged();
        }
    }

    /// <summary>
    /// Stores the panel quantity under the selected tool's name. An invalid quantity also marks the
    /// tool unavailable, both on the item and on the panel.
    /// </summary>
    public void QtyChanged(bool hasValidQty) {
        var selectedTool = mItems.Cast<FToolItem>().FirstOrDefault(a => a.Selected);

        if (selectedTool is not null) {
            mMC.SetToolInventory(selectedTool.Name, mQtyPanel.Qty);

            // if qty messed with by user to go to zero, toggle available setting
            if (!hasValidQty) {
                selectedTool.Active = mQtyPanel.Available = false;
            }
            mInventoryChanged = true;
        }
    }

    private void OnAddTool(object sender, RoutedEventArgs e) {
        // Each chosen file is imported and reported on its own. When several files succeed,
        // sToolType ends up on the type of the last one that parsed.
        if (FX.GetOpenFilenames(this, FileDialog.EPath.Tool, out string[] f, OpenFileThumbnails.Render)) {
            bool added = false;
            foreach (string g in f) {
                if (AddTool(g)) {
                    FX.Out(EOut.Info, 1053, FX.GetFileNameWithoutExtension(g));
                    added = true;
                }
                else {
                    FX.Out(EOut.Error, 1054, Path.GetFileName(g));
                }
            }
            if (added) {
                mDirty = 1;
                // Both tool caches are flushed so that newly copied tool files are read again.
                ZBWBlade.FlushCache();
                ENWTool.FlushCache();
                // Setting SelectedIndex raises SelectionChanged, whose handler calls Refresh.
                // Refresh is therefore called directly only when the index stays the same.
                if (mToolType.SelectedIndex != (int)sToolType)
                    mToolType.SelectedIndex = (int)sToolType;
                else
                    Refresh();
            }
        }
    }
    /// <summary>
    /// The constructor is private, so this is the way to open the dialog.
    /// </summary>
    public static void Edit(FoldMachine fmc) {
        BA.RunDialog(new FToolInventoryDlg(fmc));
    }
    /// <summary>
    /// A first click on an unselected item makes it the only selected one and fills the quantity
    /// panel, then returns without touching the config. Only ENW and ZBW items get a tool object. A
    /// second click on the already selected item applies the change described below.
    /// </summary>
    internal void OnToggle(int n) {
        FToolItem item = (FToolItem)mItems[n];
        if (!item.Selected) {
            for (int i = 0; i < mItems.Count; i++)
                ((FToolItem)mItems[i]).Selected = (i == n);
            object tool = null;
            switch (sToolType) {
                case EFToolType.ENW:
                    tool = ENWTool.Get(item.Name);
                    break;
                case EFToolType.ZBW:
                    tool = ZBWBlade.Get(item.Name);
                    break;
            }
            mQtyPanel.Tool = tool;
            // The inventory is looked up by item name together with the type name as a string.
            mQtyPanel.Qty = mMC.GetToolInventory(item.Name, sToolType.ToString());
            mQtyPanel.Available = item.Active;
            return;
        }
        FoldMCSettings mc = mMC.MCConfig;
        int s = 0;
        switch (sToolType) {
            case EFToolType.BH: 
                // Single-slot types (BH, CF, LBH, OBW, UBW) store one name. For example, with
                // items [A active, B] and B selected, a click on B sets FUpperJaw to B, makes B
                // the only active item, and sets s to 2.
                if (mc.FUpperJaw != item.Name) { 
                    mc.FUpperJaw = item.Name; 
                    s = 2; 
                }
                break;
            case EFToolType.CF: 
                if (mc.FCFrame != item.Name) { 
                    mc.FCFrame = item.Name; 
                    s = 2; 
                }
                break;
            case EFToolType.LBH: 
                if (mc.FLowerJaw != item.Name) { 
                    mc.FLowerJaw = item.Name; 
                    s = 2; 
                }
                break;
            case EFToolType.OBW: 
                if (mc.FUpperBlade != item.Name) { 
                    mc.FUpperBlade = item.Name; 
                    s = 2; 
                }
                break;
            case EFToolType.UBW: 
                if (mc.FLowerBlade != item.Name) { 
                    mc.FLowerBlade = item.Name; 
                    s = 2; 
                }
                break;
            case EFToolType.ENW:
            case EFToolType.ZBW:
            case EFToolType.LSUP:
            case EFToolType.GRP:
                // List types flip only this item and then rebuild the config list from every
                // active item.
                item.Active = !item.Active;
                s = OnSequenceChanged();
                break;
            default:
                throw new InvalidOperationException();
        }
        if (s == 2) {
            for (int i = 0; i < mItems.Count; i++)
                ((FToolItem)mItems[i]).Active = i == n;
        }
        mDirty = Math.Max(mDirty, s);

        mQtyPanel.Available = item.Active;
    }
    /// <summary>
    /// Follows mItems order: configured tools first, in config order, as Refresh placed them, then
    /// the rest.
    /// </summary>
    string[] ActiveNames => mItems.OfType<FToolItem>().Where(a => a.Active).Select(a => a.Name).ToArray();
    /// <summary>
    /// With pending changes, this writes settings.curl from the machine, signals ConfigChanged and
    /// MCUpdated, and resets an open part editor. The reset picks the skin from the geometry the
    /// part has (drawing, then model, then surface model), clears the part's FoldTech, and calls
    /// ResetTools.
    /// </summary>
    void OnClosing(object sender, CancelEventArgs e) {
        if (mDirty > 0) {
            Stream s = BA.OpenWrite("mc:" + mMC.Id + "/settings.curl");
            // Disposing the StreamWriter also disposes the stream opened on the line above.
            using (StreamWriter w = new StreamWriter(s)) {
                FluxSettings c = new FluxSettings(mMC);
                c.Save(w, true);
                Hub.ConfigChanged.Invoke();
            }
            FBoost.MCUpdated(mMC.Id);

            var editor = PartEditor.Current;
            if (editor != null)
            {
                var part = editor.Part;
                if (part.Dwg != null)
                {
                    editor.Skin = EPartView.DXF;
                }
                else if (part.Model != null)
                {
                    editor.Skin = EPartView.SOLIDZ;
                }
                else if (part.SurfaceModel != null)
                {
                    editor.Skin = EPartView.SOLIDF;
                }
                part.FoldTech = null;
                mMC.ResetTools();
            }
        }
        if (mInventoryChanged) 
            mMC.SaveToolInventory();
    }
    /// <summary>
    /// Compares the active names with the config list for the current type and replaces the list
    /// when it differs, returning 1. It returns 0 when nothing changed or the type has no list.
    /// </summary>
    internal int OnSequenceChanged() {
        int s = 0;
        string[] v = ActiveNames;
        var mc = mMC.MCConfig;
        switch (sToolType) {
            case EFToolType.ENW: 
                if (!mc.FENWTools.EQ(v))   { 
                    mc.FENWTools = v;   
                    s = 1; 
                } 
                break;
            case EFToolType.ZBW: 
                if (!mc.FZBWBlades.EQ(v))  { 
                    mc.FZBWBlades = v;  
                    s = 1; 
                } 
                break;
            case EFToolType.LSUP:
                if (!mc.FLowerSupports.EQ(v)){ 
                    mc.FLowerSupports = v;
                    s = 1; 
                } 
                break;
            case EFToolType.GRP:
                // a[4..] drops the first four characters, which is the "GRP-" prefix Refresh puts
                // on gripper names.
                EFGripper[] arr = v.Select(a => BA.Convert<EFGripper>(a[4..])).ToArray();
                if (!mc.FGrippers.EQ(arr)) { 
                    mc.FGrippers = arr; 
                    s = 1; 
                } 
                break;
        }
        mDirty = Math.Max(mDirty, s);
        return s;
    }
    void Refresh() {
        string[] v;
        var files = BA.EnumFiles("ftool:", ".tdata").Select(a => a.Replace('\\','/')).ToList();
        // The loop walks backward so that RemoveAt does not shift entries still to be checked. The
        // name part starts after the last '/', or after ':' for a file directly under "ftool:".
        // For example, "ftool:sub/ZBW-10.tdata" is kept for ZBW.
        for (int i = files.Count - 1; i >= 0; i--) {
            int j = files[i].LastIndexOf('/') + 1;
            if (j == 0) j = files[i].LastIndexOf(':') + 1;
            if (!files[i][j..].StartsWithIC(sToolType.ToString()))
                files.RemoveAt(i);
        }
        var mc = mMC.MCConfig;
        // The status text id is 288 for the multi-select types ENW, ZBW and GRP, and stays 287 for
        // all others.
        int x = 287;
        switch (sToolType) {
            case EFToolType.ENW: 
                v = mc.FENWTools;   
                x = 288; 
                break;
            case EFToolType.ZBW: 
                v = mc.FZBWBlades;  
                x = 288; 
                break;
            case EFToolType.GRP:
                // Grippers are stored as enum values, so the names are rebuilt as "GRP-" plus the
                // uppercase value to match the file names.
                v = mc.FGrippers.Select(a => "GRP-" + a.ToString().ToUpper()).ToArray();
                x = 288;
                break;
            case EFToolType.BH: 
                v = new string[]{ mc.FUpperJaw }; 
                break;
            case EFToolType.CF: 
                v = new string[] { mc.FCFrame }; 
                break;
            case EFToolType.OBW: 
                v = new string[] { mc.FUpperBlade }; 
                break;
            case EFToolType.UBW: 
                v = new string[] { mc.FLowerBlade }; 
                break;
            case EFToolType.LBH: 
                v = new string[] { mc.FLowerJaw };
                break;
            case EFToolType.LSUP: 
                v = mc.FLowerSupports; 
                break;
            default: 
                throw new InvalidOperationException();
        }
        mItems = new List<FrameworkElement>();
        mStatus.Text = x.XL();
        HashSet<string> added = new HashSet<string>();
        // Configured names without a matching file are skipped. The set records matched file
        // paths, so the second loop adds only the unconfigured files, all of them inactive.
        foreach (string s in v) {
            string n = files.FirstOrDefault(a => BStringExtensions.EqualsIC(FX.GetFileNameWithoutExtension(a), s), null);
            if (n != null) {
                mItems.Add(new FToolItem(n, sScale, true, sToolType == EFToolType.GRP));
                added.Add(n);
            }
        }
        foreach(string s in files)
            if (!added.Contains(s))
                mItems.Add(new FToolItem(s, sScale, false, sToolType == EFToolType.GRP));
        mList.Items = mItems;
    }
}
