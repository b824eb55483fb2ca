/*
 * Shows a small panel for saving the current fold operation's setup to a file and loading one back
 * into it. The dialogs go through FX.GetSaveFilename and FileDialog, and the file work goes
 * through FoldSetupData.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Flux.Internal;

namespace Flux
{
	//=================================================================================================
	internal class FoldSetupGlob : Glob
	{
		FoldOp		mOp;
		FoldTech	mTech;
		object      mBackObj;
		
		//-----------------------------------------------------------------------------------------
		public FoldSetupGlob(FoldSetupProxy proxy) : base(proxy)
		{
			mOp = proxy.Op;
			mTech = mOp.Tech;
			mBackObj = proxy.BackObj;
		}

		//-----------------------------------------------------------------------------------------
		public override void GetUI(List<GElement> set)
		{
			Header(EGTag.EditSetup.XL());
			Button(EGTag.SaveSetup, SaveSetup, 3052);
			Button(EGTag.LoadSetup, LoadSetup, 3053);
			Navigate(GNavigate.EDir.Down, EGTag.EditMounts, mBackObj, 458);
		}

		//-----------------------------------------------------------------------------------------
		void SaveSetup()
		{
			// Saving does nothing when the owner's info forbids it, and the suggested filename is
			// the owner's display name.
			if(mTech.Owner.Info.CannotSave)
				return;
			if(FX.GetSaveFilename(GlobHost.It, FileDialog.EPath.FoldSetup, out string filename,
				mTech.Owner.DisplayName))
			{
				FoldSetupData.Save(filename, mOp);
			}
		}
		//-----------------------------------------------------------------------------------------
		void LoadSetup()
		{
			var dlg = new FileDialog(FileDialog.Mode.Open, FileDialog.EPath.FoldSetup)
			{
				Filters = ["Fold Setup Files|*.fsetup"],
				RenderThumbnail = OpenFileThumbnails.Render
			};
			if(dlg.Run(GlobHost.It))
			{
				FoldSetupData.Load(dlg.FileName, mOp);
			}
			// The selection is cleared whether or not a file was loaded.
			BHub.ClearSelection();
		}
	}
}
