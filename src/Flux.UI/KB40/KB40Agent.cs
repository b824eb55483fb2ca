/*
 * Handles the part editor for a KB40 pallet held by the part's FoldTech: activation shows the
 * pallet scene and selects the pallet's first part. Save reuses FoldAgent.SaveNCWithUI, Station
 * selects a station proxy, and other commands go to the base agent.
 */
namespace Flux;

internal class KB40Agent : PartEditAgent
{
	public KB40Agent( PartEditor pe ) : base( pe )
	{
		mTech = mPart.FoldTech;
		mPallet = mTech.QPallet;
	}

	public override void Activate( bool active )
	{
		base.Activate( active );
		if( active )
		{
			CmdBar.SetCmds( ECmd.Station, ECmd.Save, ECmd.Separator, ECmd.Settings, ECmd.Cancel );
			Lux.UIScene = new Scene( MakeWrapperVM(new KB40PalletVM(mPallet)), KB40Pallet.FrameDwg.Bound.InflatedF(1.1) );
			BHub.Selection = mPallet.Parts[ 0 ];
		}
	}


	public override bool HandleCmd( ECmd cmd, object[] data )
	{
		switch( cmd )
		{
		case ECmd.Save:				FoldAgent.SaveNCWithUI( mTech );
									break;

		case ECmd.Station:			BHub.Selection = new KB40StationProxy() { Pallet = mPallet };
									break;

		default:					return base.HandleCmd( cmd, data );
		}

		// The handled cases also return false.
		return false;
	}

	readonly KB40Pallet mPallet;
	readonly FoldTech mTech;
}
