namespace Flux
{
    /// <summary>The editor of one open document, shown in a document tab (DocumentTab): the tab shows its icon, name,
    /// description (split on " • ", a click on part i calls EditProps(i)), skins and modified mark</summary>
    public interface IFluxDocEditor
    {
        /// <summary>The document (Part, NestJob, Layout...)</summary>
        object Doc { get; }
        /// <summary>The name on the tab; setting it renames the document</summary>
        string DocName { get; set; }
        /// <summary>The parts of the tab's description, joined by " • "</summary>
        string DocDescription { get; }
        /// <summary>The tab's icon name</summary>
        string DocIcon { get; }
        /// <summary>The views (skins) the document can be shown in, and the current one</summary>
        IList<string> DocSkins { get; }
        string DocSkin { get; set; }
        /// <summary>The length unit of the document</summary>
        EUnit Unit { get; }
        /// <summary>The document has unsaved changes</summary>
        bool Modified { get; }
        /// <summary>The document runs in diagnostic mode (StopDiagnostic ends it)</summary>
        bool Diagnostic { get; }
        void StopDiagnostic();
        /// <summary>The tab became the active one (true) or another did (false)</summary>
        void Activate(bool active);
        /// <summary>The tab is about to close: false keeps it open (the user cancelled saving)</summary>
        bool Closing();
        /// <summary>The tab was closed</summary>
        void Closed();
        /// <summary>Saves under the current name; false if that failed or was cancelled</summary>
        bool Save();
        /// <summary>Saves under a name the user picks; returns it, or null if cancelled</summary>
        string SaveAs();
        /// <summary>Edits the properties of part idx of the description</summary>
        void EditProps(int idx);
        /// <summary>Switches to the document's n-th sub-view</summary>
        void Switch(int n);
        /// <summary>Does an edit command (Select all) if execute, else only tells whether it can</summary>
        bool HandleEditCmd(EEditCmd cmd, bool execute) => false;
    }
}
