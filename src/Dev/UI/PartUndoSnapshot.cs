namespace Flux
{
    /// <summary>A state of a part for undo: the part as its own file text (info, layers, blocks, entities) and its
    /// file name, with the view to show when the step is taken back or done again.</summary>
    public class PartUndoSnapshot : IUndoSnapshot
    {
        /// <summary>What else than the part a step changed.</summary>
        public enum ESpecial { None, DocumentTab }

        public PartUndoSnapshot(PartEditor editor, PartUndoSnapshot basis, string description)
        {
            mEditor = editor;
            Description = description;
            var part = editor.Part;
            using (var w = new StringWriter())
            {
                PartFile.Write(part, w);
                mText = w.ToString();
            }
            mHasDwg = part.Dwg != null;
            mFileName = part.Info.FileName;
            Skin = editor.Skin;
            IsSameAsBasis = basis != null && basis.mText == mText && basis.mHasDwg == mHasDwg && basis.mFileName == mFileName;
        }

        public string Description { get; }
        public IUndoSite Site => mEditor;

        /// <summary>True if the part is as in the snapshot this one was taken after.</summary>
        public bool IsSameAsBasis { get; }

        /// <summary>The view the step was made in (shown again when it is undone or redone).</summary>
        public EPartView Skin { get; set; }

        public ESpecial Special { get; set; }

        /// <summary>Puts the part back in this state and shows the view of <paramref name="historical"/>, the step
        /// taken back or done again.</summary>
        public void Apply(PartUndoSnapshot historical)
        {
            var part = mEditor.Part;
            Part saved;
            using (var r = new StringReader(mText))
                saved = PartFile.Read(r);
            part.Info.Name = saved.Info.Name;
            part.Info.FileName = mFileName;
            part.Info.SrcFilename = saved.Info.SrcFilename;
            part.Info.Attachments = saved.Info.Attachments;
            part.MatlName = saved.MatlName;
            part.Thickness = saved.Thickness;
            part.Flags = saved.Flags;
            part.Dwg = mHasDwg ? saved.Dwg : null;
            var cut = part.CutTech;                                                 // the cutting as saved, else tooled afresh
            if ((part.CutTech = saved.CutTech) == null && cut != null && part.Dwg != null)
                part.DoSwitchToCutting(EDoFlags.Silent, cut.Config.Machine, cut.Config.LaserPage);
            part.IsDirty = true;
            var skin = historical?.Skin ?? Skin;
            var skins = mEditor.PossibleSkins;
            if (skins.Contains(skin) && skin != mEditor.Skin)
                mEditor.Skin = skin;
            else if (skins.Contains(mEditor.Skin))
                mEditor.Agent?.Refresh(mEditor.Agent.State);        // the same view shows the restored part
            else
                mEditor.Skin = skins[0];                            // its view is gone (a layout of the flat restored is not made yet)
        }

        readonly PartEditor mEditor;
        readonly string mText, mFileName;
        readonly bool mHasDwg;
    }
}
