/*
 * Hosts an FTPanel in a resizable window that loads a text file, saves it back after copying the
 * previous contents to a .bak file, and lists the panel's document errors in a strip below it.
 * Open is the entry point: it builds the window, loads the file and shows it. The menu's command
 * strings match the CmdSink attributes on the handler methods. mFile is the shared state: LoadFrom
 * and Save As set it, and Save reads it to choose between writing in place and asking for a path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;

namespace Flux
{
   public class FTextEditor : FXWindow
	{
      string mFile;

      readonly FTPanel mEditBox;
      readonly string mFileSpec;
      readonly ListBox mErrors;
      readonly CmdRouter mRouter;

      /// <summary>
      /// Private, so editors are created through Open; fileSpec becomes the only filter offered by
      /// the open and save dialogs.
      /// </summary>
      FTextEditor(FTPanel panel,string fileSpec,string caption = "")
      {
         mRouter = new CmdRouter();
         mErrors = new ListBox{MaxHeight = 120,BorderThickness = Geo.Thk(0),Background = BA.Convert<Brush>("#FFB050"),MinHeight = 0,Margin = Geo.Thk(4,-2,4,4)};
			mEditBox = panel;
         mFileSpec = fileSpec;
         MinWidth = 550;
         MinHeight = 250;
			Init(caption,EFlag.PosMemo|EFlag.SizeMemo|EFlag.Resizeable|EFlag.Menu|EFlag.CloseOnEsc);
         var mbuilder = new MenuBuilder(Menu);
         mbuilder.Push(EGTag.FileMenu);
         mbuilder.Add(EGTag.Open,"cmd:COpen","Ctrl+O");
         mbuilder.Add(EGTag.Save,"cmd:CSave","Ctrl+S");
         mbuilder.Add(EGTag.SaveAs,"cmd:CSaveAs","Ctrl+S");
         mbuilder.AddSep();
         mbuilder.Add(EGTag.Exit,"cmd:CExit");
         mbuilder.Pop();
         mbuilder.Push(EGTag.EditMenu);
         mbuilder.Add(EGTag.Cut,"cmd:CCut","Ctrl+X");
         mbuilder.Add(EGTag.Copy,"cmd:CCopy","Ctrl+C");
         mbuilder.Add(EGTag.Paste,"cmd:CPaste","Ctrl+V");
         mbuilder.AddSep();
         mbuilder.Pop();

         // Both children dock to the bottom, so the order of these two calls decides which one
         // sits lower.
         Panel.Add(mErrors,Dock.Bottom);
         Panel.Add(mEditBox,Dock.Bottom);
         mEditBox.PWatch(new PropChangedHandler(OnDocPropChanged));
         mRouter.SetMainWindow(this);
		}
      public static void Open(string filename,FTPanel panel,string fileSpec)
      {
         var ed = new FTextEditor(panel,fileSpec,Path.GetFileName(filename));
         ed.LoadFrom(filename);
         ed.Show();
      }
      void LoadFrom(string filename)
      {
         try
         {
            mEditBox.Load(BA.ReadAllLines(filename));
            mFile = filename;
         }
         catch(Exception)
         {
            // On any read failure the message becomes the document text and mFile is cleared, so a
            // later Save goes through Save As rather than writing to the path that failed.
            mEditBox.Load(new string[]{"Unable to load '" + filename + "'"});
            mFile = null;
         }
      }
      void OnDocPropChanged(object sender,EProp prop)
      {
         if(prop == EProp.FTErrors)
         {
            // Rebinds the error list to the panel's current DocErrors through BA.UIPost rather
            // than inline.
            BA.UIPost(()=>mErrors.ItemsSource = mEditBox.DocErrors);
         }
      }
      protected override void OnPreviewKeyDown(KeyEventArgs e)
      {
         if(e.Key == Key.Escape)
         {
            e.Handled = true;
            Close();
         }
      }
      [CmdSink("cmd:CExit")]
      void CmdExit()
      {
         Close();
      }
      [CmdSink("cmd:CCut")]
      bool CmdCut(bool execute)
      {
         if(mEditBox.IsReadOnly)
            return false;
         if(execute)
            mEditBox.Command(FTPanel.ECmd.Cut);
         return true;
      }
      [CmdSink("cmd:CCopy")]
      bool CmdCopy(bool execute)
      {
         if(mEditBox.IsReadOnly)
            return false;
         if(execute)
            mEditBox.Command(FTPanel.ECmd.Copy);
         return true;
      }
      [CmdSink("cmd:CPaste")]
      bool CmdPaste(bool execute)
      {
         if(mEditBox.IsReadOnly)
            return false;
         if(execute)
            mEditBox.Command(FTPanel.ECmd.Paste);
         return true;
      }
      [CmdSink("cmd:CSave")]
      bool CmdSave(bool execute)
      {
         if(execute)
         {
            // With no path, Save falls back to Save As, which calls back here once a path is
            // chosen.
            if(mFile == null)
            {
               CmdSaveAs(true);
            }
            else
            {
               //do backup here
               string bak = Path.ChangeExtension(mFile,".bak");
               // The backup replaces the extension, so 'notes.txt' is copied to 'notes.bak',
               // overwriting any earlier backup; a failed copy is ignored and the save still goes
               // ahead.
               if(mFile.IsFile())
               {
                  try
                  {
                     File.Copy(mFile,bak,true);
                  }
                  catch{}
               }
               try
               {
                  File.WriteAllText(mFile,mEditBox.Doc.FullText);
               }
               catch(Exception ex)
               {
                  FX.Out(EOut.Fatal,"Unable to save '{0}' : {1}",Path.GetFileName(mFile),ex.ToString());
               }
            }
         }
         return true;
      }
      [CmdSink("cmd:CSaveAs")]
      bool CmdSaveAs(bool execute)
      {
         if(execute)
         {
            var fd = new FileDialog(FileDialog.Mode.Save,FileDialog.EPath.Save);
            fd.Filters = new string[]{mFileSpec};
            if(mFile != null)
            {
               fd.FileName = Path.GetFileName(mFile);
               fd.StartDirectory = Path.GetDirectoryName(mFile);
            }
            if(fd.Run(this))
            {
               mFile = fd.FileName;
               // mFile is switched before saving, so later Saves go to the new path.
               CmdSave(true);
            }
         }
         return true;
      }
      [CmdSink("cmd:COpen")]
      void CmdOpen()
      {
         var fd = new FileDialog(FileDialog.Mode.Open,FileDialog.EPath.Open);
         fd.Filters = new string[]{mFileSpec};
         if(fd.Run(this))
         {
            LoadFrom(fd.FileName);
         }
      }
   }
}
