/*
 * Builds the attachments panel for a part: a chooser over the attachment file names, Link and
 * ExportNC check boxes for the selected attachment, and Remove, Edit and Add buttons. Each change
 * replaces or mutates the part's attachment array, then marks the part, and any bend tech code,
 * dirty. The selected position lives in a static field, so all instances share it, and the Index
 * getter clamps it to the current array on every read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Flux;

internal class AttachmentsGlob(Attachment.Proxy prox) : Glob(prox)
{
   
    private readonly Part mPart = prox.Part;
    private static int mIndex;
    
    
    public override void GetUI(List<GElement> set)
    {
        set.Add(new GHeader(EStr.Attachments));
        
        set.Add(new GChoices(EGTag.Attachments, this, nameof(Index), nameof(Names)){WideCombo = true});

        // Link, ExportNC, Remove and Edit all act on the selected attachment, so they are shown
        // only when one exists.
        if (!Empty)
        {
            set.Add(new GCheckBox(EGTag.Link, this, nameof(Link)));
            set.Add(new GCheckBox(EGTag.ExportNC, this, nameof(ExportNC)));

            
            set.Add(new GButton(EGTag.Remove, DoRemove));
            set.Add(new GButton(EGTag.Edit, DoEdit));
            
        }
        set.Add(new GButton(EGTag.AddAttachment, DoAdd));

    }


    void DoAdd()
    {
        if (FX.GetOpenFilename(GlobHost.It, FileDialog.EPath.Attachments, out var path, null))
        {
            var l = mPart.Info.Attachments.ToList();
            l.Add(new Attachment
            {
                File        = path,
                ExportNC    = true,
                Data        = File.ReadAllBytes(path)
            });
            // Selects the newly appended attachment; with two existing entries this gives index 2.
            mIndex = l.Count - 1;
            UpdateWith(l);
        }
    }
    
    
    void DoEdit()
    {
        var a = A;
        var path = A.File;

        // When the stored path is no longer a file, the captured attachment's bytes are written to
        // a temp file of the same name, and that copy is opened instead.
        if (!path.IsFile())
        {
            using (new Hourglass())
                mPart.Info.LoadAttachments(false);
            
            path = Path.Combine(Path.GetTempPath(), Path.GetFileName(path));
            
            if (a.Data != null)
                File.WriteAllBytes(path, a.Data);
        }
        
        
        FX.EditDoc(path);

        SetDirty();
    }
    
    
    void DoRemove() 
    {
        var l = mPart.Info.Attachments.ToList();
        l.RemoveAt(Index);
        UpdateWith(l);
    }

    void SetDirty()
    {
        mPart.IsDirty = true;
        
        if (mPart.BendTech != null)
            mPart.BendTech.CodeDirty = true;
    }

    
    void UpdateWith(IEnumerable<Attachment> list)
    {
        mPart.Info.Attachments = list.ToArray();
        SetDirty();
        Refresh();
        ToolTray.Update();
    }
    
    Attachment      A               => mPart.Info.Attachments[Index];
    bool            Empty           => mPart.Info.Attachments.IsBlank();
    bool            ExportNC 
    { 
        get => A.ExportNC;
        set
        {
            A.ExportNC = value;
            SetDirty();
        }
    }
    
    bool            Link 
    { 
        get => A.Link;
        set
        {
            A.Link = value;
            SetDirty();
        }
    }
    
    string[]        Names           => mPart.Info.Attachments.Select(a => Path.GetFileName(a.File)).ToArray();
    

    int Index
    {
        get
        {
            // With three attachments, a stored 5 becomes 2 and -1 becomes 0; with none, the index
            // is -1.
            mIndex = Empty ? -1 : mIndex.Clamp(0, mPart.Info.Attachments.Length - 1) ;
            return mIndex;
        }
        set
        {
            mIndex = value;
            Refresh();
        }
    }
}
