using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flux
{
    /// <summary>The text panel of FTextEditor: the lines of a document in a monospaced box that scrolls both ways. A
    /// panel made with a checker lists the checker's errors in DocErrors after each edit (EProp.FTErrors).</summary>
    public class FTPanel : ContentControl, INotifyPropChanged
    {
        /// <summary>The edit commands of the panel</summary>
        public enum ECmd { Cut, Copy, Paste }

        /// <summary>The document shown</summary>
        public sealed class Document(TextBox box)
        {
            /// <summary>The whole text, lines ended by new lines</summary>
            public string FullText => box.Text;
        }

        /// <summary>A panel; checker, if given, returns the errors it finds in the full text</summary>
        public FTPanel(Func<string, IEnumerable<string>> checker = null)
        {
            mChecker = checker;
            mBox = new TextBox
            {   AcceptsReturn = true, AcceptsTab = true, FontFamily = new FontFamily("Consolas"),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            Doc = new Document(mBox);
            mCheck = new LazyCall(Check);
            mBox.TextChanged += (_, _) => { if (mChecker != null) mCheck.Exec(); };
            Content = mBox;
        }

        public Document Doc { get; }

        /// <summary>The errors the checker found in the text (empty without a checker)</summary>
        public IReadOnlyList<string> DocErrors { get; private set; } = [];

        public bool IsReadOnly { get => mBox.IsReadOnly; set => mBox.IsReadOnly = value; }

        /// <summary>Shows the lines (the caret at the start)</summary>
        public void Load(IEnumerable<string> lines)
        {
            mBox.Text = string.Join(Environment.NewLine, lines);
            mBox.CaretIndex = 0;
            mBox.ScrollToHome();
        }

        /// <summary>Cuts, copies or pastes through the clipboard</summary>
        public void Command(ECmd cmd)
        {
            switch (cmd)
            {   case ECmd.Cut: mBox.Cut(); break;
                case ECmd.Copy: mBox.Copy(); break;
                case ECmd.Paste: mBox.Paste(); break;
            }
        }

        void Check()
        {
            var errors = mChecker(Doc.FullText).ToList();
            if (errors.SequenceEqual(DocErrors)) return;
            DocErrors = errors;
            PFire(EProp.FTErrors);
        }

        public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => BA.PWatch(ref mPCHandler, handler, file, line);
        public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
        public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

        readonly TextBox mBox;
        readonly Func<string, IEnumerable<string>> mChecker;
        readonly LazyCall mCheck;
        PropChangedHandler mPCHandler;
    }
}
