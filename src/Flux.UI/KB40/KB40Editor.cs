/*
 * Edits a standalone KB40 pallet document. Activate registers the command handler, builds a scene
 * around the pallet and sets the static Current, and deactivation undoes each of these. Save falls
 * back to SaveAs when the pallet has no file. Modified is always false and Closing always allows
 * closing.
 */
using System.Runtime.CompilerServices;

namespace Flux;

public class KB40Editor : IFluxDocEditor, INotifyPropChanged
{
	readonly		KB40Pallet	mPallet;
	Scene			mScene;
	static	        KB40Editor	sCurrent;

	public KB40Editor( KB40Pallet pallet ) => mPallet = pallet;

	public bool Diagnostic => false;
	public string DocName
	{
		// "Untitled" is shown until the pallet has a file.
		get => mPallet.File != null ? Path.GetFileNameWithoutExtension(mPallet.File) : "Untitled";
		set { }
	}
	public void Closed() { }

	public string DocDescription => DocName;
	public string DocIcon => "layout";
	public IList< string > DocSkins	=> new[] { "kb40" };
	public string DocSkin
	{
		get => "kb40";
		set { }
	}

	public Object Doc => mPallet;
	public EUnit Unit => FX.DefaultUnit;

	public bool Modified => false;
	public bool Closing() => true;

	public void Activate( bool active )
	{
		if( active )
		{
			CmdBar.SetCmds( ECmd.AddFile, ECmd.Separator, ECmd.AddPart, ECmd.Station,
							    ECmd.Save,
							    ECmd.Separator, ECmd.Settings, ECmd.Cancel );
			FX.AddCmdHandler( HandleCmd );

			List< VModel > models = new List< VModel >();
			models.AddM(GlobActors.It, DragActors.It, MiscActors.It, new KB40PalletVM(mPallet));
			// The view bounds are the pallet bound inflated by 1.2.
			Lux.UIScene = mScene = new Scene(new GroupVModel("JobEditor", models), mPallet.Bound.InflatedF(1.2));
			sCurrent = this;
			return;
		}

		mScene = null;
		Lux.UIScene = null;
		FX.RemoveCmdHandler( HandleCmd );
		sCurrent = null;
	}

	public static KB40Editor Current => sCurrent;

	bool HandleCmd( ECmd cmd, object[] data )
	{
		switch( cmd )
		{
		// A failure to add a part is reported as an error with the chosen path.
		case ECmd.AddPart:	if( FX.GetOpenFilename(null, FileDialog.EPath.Jobs, out var pathname, OpenFileThumbnails.Render) )
								try { mPallet.AddPart(pathname); } catch { FX.Out(EOut.Error, 3027, pathname); }
			break;

		case ECmd.Station:	BHub.Selection = new KB40StationProxy() { Pallet = mPallet };
			break;

		case ECmd.Save:		Save();
			break;
		}

		// False is returned for every command, including those handled above.
		return false;
	}

	public bool Save()
	{
		// With no file, saving succeeds only if the user picks a name.
		if( mPallet.File == null ) return SaveAs() != null;

		mPallet.Save();
		return true;
	}

	public string SaveAs()
	{
		if( FX.GetSaveFilename( null, FileDialog.EPath.Obj, out var pathname ) )
		{
			mPallet.File = pathname;
			// File is now set, so Save writes directly and does not call back into SaveAs.
			Save();
			DocumentTab.It.UpdateTab();
			return mPallet.File;
		}

		return null;
	}

	public void ZoomExtents() => mScene.ZoomExtents( 0.2 );
	public void EditProps( int idx )	{ }

	public void StopDiagnostic() { }
	public void Switch( int n ) { }

	/// <summary>
	/// Watchers accumulate in mPCHandler along with the caller's file and line, which the compiler
	/// attributes fill in.
	/// </summary>
	public void PWatch( PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0 ) => BA.PWatch( ref mPCHandler, handler, file, line );
	public void PUnwatch( PropChangedHandler handler ) => BA.PUnwatch( ref mPCHandler, handler );
	public void PFire( EProp prop ) => mPCHandler.Fire( this, prop );

	PropChangedHandler mPCHandler;
}
