namespace Flux
{
    /// <summary>Diagnostic sessions: a document opened from a diagnostic file (.fxdiag) is shown with the
    /// diagnostic data saved in it; the session ends, and the data is let go, when its editor is left.</summary>
    public static class DiagnosticMode
    {
        /// <summary>Ends the diagnostic session of <paramref name="doc"/>, if one runs.</summary>
        public static void Stop(object doc)
        {
            if (doc != null)
                sData.Remove(doc);
        }

        /// <summary>The diagnostic data of the documents with a session running.</summary>
        static readonly Dictionary<object, object> sData = [];
    }
}
