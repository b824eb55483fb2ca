/*
 * Wraps a Report as a document editor. The constructor builds the designer frame and marks the
 * editor modified whenever the report's items change. Show records the editor in a static list and
 * either adds it to the document tab or opens its own window, which Activate creates on first use.
 * Closing goes through the tab when the tab holds the editor, and otherwise through Closed. Save
 * falls back to SaveAs for a report without a file; both clear the modified flag and refresh the
 * tab.
 */
using System.Windows;

namespace Flux;

/// <summary>The document editor of a report: its tab, and a window holding the designer (ReportFrame). The skins
/// are the report's views; Save writes the template.</summary>
public class ReportEditor : IFluxDocEditor
{
    /// <summary>
    /// The editors shown and not yet closed; Closed removes an editor from this list.
    /// </summary>
    static readonly List<ReportEditor> sOpen = [];
    /// <summary>
    /// Indexed by the report's view: DocSkin casts View to an index here, and Switch casts an index
    /// back, so the order must follow Report.EView.
    /// </summary>
    static readonly string[] sSkins = ["Design", "Text only", "Mini", "Flats"];
    readonly Report mReport;
    readonly ReportFrame mFrame;
    Window mWindow;
    bool mModified;

    public ReportEditor(Report report)
    {
        mReport = report;
        mFrame = new ReportFrame(report);
        report.Items.Changed += (_, _) => SetModified();
    }

    /// <summary>Shows the data buttons (the members of the data that items can show)</summary>
    public bool ShowSourceButtons { set => mFrame.ShowSourceButtons = value; }

    /// <summary>Opens the editor in a new tab</summary>
    public void Show()
    {
        sOpen.Add(this);
        if (DocumentTab.It != null)
            DocumentTab.It.Add(this);
        else
            Activate(true);
    }

    /// <summary>Closes every report editor</summary>
    public static void CloseAll()
    {
        // Walks a copy, because closing an editor removes it from sOpen.
        foreach (var ed in sOpen.ToList())
            if (DocumentTab.It == null || !DocumentTab.It.AllEditors.Contains(ed))
                ed.Closed();
            else
                DocumentTab.It.Close(ed);
    }

    void SetModified()
    {
        // Only the first change refreshes the tab; later changes do nothing until Save or SaveAs
        // clears the flag.
        if (mModified) return;
        mModified = true;
        DocumentTab.It?.UpdateTab();
    }

    // IFluxDocEditor
    public object Doc => mReport;
    public string DocName
    {
        get => mReport.Name;
        // The name always comes from the report, so setting it does nothing.
        set { }
    }
    /// <summary>
    /// A 210.4 x 297 page gives "Name • 210 x 297".
    /// </summary>
    public string DocDescription => $"{DocName} • {Math.Round(mReport.Settings.PageSize.X)} x {Math.Round(mReport.Settings.PageSize.Y)}";
    public string DocIcon => "report";
    public IList<string> DocSkins => sSkins;
    public string DocSkin
    {
        get => sSkins[(int)mReport.View];
        set { int i = Array.IndexOf(sSkins, value); if (i >= 0) mReport.View = (Report.EView)i; }
    }
    public EUnit Unit => FX.DefaultUnit;
    public bool Modified => mModified;
    public bool Diagnostic => false;
    public void StopDiagnostic() { }

    public void Activate(bool active)
    {
        if (active)
        {
            if (mWindow == null)
            {
                mWindow = new Window { Title = DocName, Content = mFrame, Width = 900, Height = 1000, Owner = BA.MainWin };
                mWindow.Loaded += (_, _) => mFrame.ZoomExtents();
                // Cancels the close when the tab holds this editor and refuses to close it.
                mWindow.Closing += (_, e) => e.Cancel = DocumentTab.It?.AllEditors.Contains(this) == true && !DocumentTab.It.Close(this);
                // mWindow is set to null first, so Closed does not close this window a second
                // time.
                mWindow.Closed += (_, _) => { if (mWindow != null) { mWindow.Content = null; mWindow = null; Closed(); } };
            }
            mWindow.Show();
            BHub.Selection = mReport;
            Hub.RaiseEditorActivatedEvent(mReport);
        }
        else
            mWindow?.Hide();
    }

    public bool Closing() => true;

    public void Closed()
    {
        sOpen.Remove(this);
        if (mWindow != null)
        {
            mWindow.Content = null;
            // mWindow is cleared before Close so the window's Closed handler finds null and does
            // not call Closed again.
            var w = mWindow;
            mWindow = null;
            w.Close();
        }
        BHub.ClearSelection();
        Hub.RaiseEditorClosedEvent(mReport);
    }

    public bool Save()
    {
        // A report with no file name goes through SaveAs; a cancelled dialog returns false.
        if (mReport.FileName == null) return SaveAs() != null;
        mReport.Save();
        mModified = false;
        DocumentTab.It?.UpdateTab();
        return true;
    }

    public string SaveAs()
    {
        if (!FX.GetSaveFilename(mWindow, FileDialog.EPath.Save, out var file, DocName, "Report templates|*.frep"))
            return null;
        mReport.Save(file);
        mModified = false;
        DocumentTab.It?.UpdateTab();
        return file;
    }

    public void EditProps(int idx) => BHub.Selection = mReport;
    public void Switch(int n) { if (n >= 0 && n < sSkins.Length) mReport.View = (Report.EView)n; }
}
