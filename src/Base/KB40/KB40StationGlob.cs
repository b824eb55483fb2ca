/*
 * Edits the stations of a KB40 pallet through a generated UI panel: one station is picked by
 * index, its position and size can be changed, and stations can be added, removed, reset to a
 * preset count or saved as the default set. Every edit builds a new Stations array and assigns the
 * whole array back to the pallet, instead of changing an element in place. The selected index in
 * mStation is clamped on each read and mirrored into the pallet's SelStation, which is 0 while the
 * glob is attached and -1 after it is detached.
 */
namespace Flux;

internal class KB40StationProxy
{
	public KB40Pallet Pallet;
}

internal class KB40StationGlob : Glob
{
	/// <summary>
	/// Only the proxy's pallet is kept, so all later edits go straight to that pallet.
	/// </summary>
	public KB40StationGlob( KB40StationProxy proxy ) : base( proxy ) => mPallet = proxy.Pallet;

	public override void GetUI( List< GElement > set )
	{
		set.Add( new GHeader( 4295 ) );
		set.Add( new GChoices( EGTag.Station, this, nameof( NStation ), nameof( Stations ) ) );

		GTextBox.MakePair(set, this,
						  EGTag.PositionXY, nameof( XPos ), 0, 3000, 10, 0, ",",
						  EGTag.YPosition, nameof( YPos ), 0, mPallet.Bound.YMax, 10, 0 );

		set.Add(new GTextBox(EGTag.Length, this, nameof( Length ), 100, 3000, 10));
		set.Add(new GTextBox(EGTag.Width, this, nameof( Width ), 100, 3000, 10));

		set.Add(new GButton(EGTag.Add, Add));
		// Remove is offered only when more than one station exists, so this panel never empties
		// the list.
		if( mPallet.Stations.Length > 1 )
			set.Add(new GButton(EGTag.Remove, Remove));
		set.Add(new GButton(EGTag.Reset, Reset));
		set.Add( new GButton(EGTag.SaveDefault, SaveDefault) { ToolTip = 4756 } );
	}

	protected override void OnAttach() => mPallet.SelStation = 0;
	protected override void OnDetach() => mPallet.SelStation = -1;

	int NStation
	{
		get
		{
			// Clamping on read keeps the index valid after the list shrinks: with 3 stations and
			// mStation 2, one removal leaves 2 stations and this read returns 1.
			mStation = mStation.Clamp(0, mPallet.Stations.Length - 1);
			return mStation;
		}
		set
		{
			mStation = value;
			Glob.Refresh();
			mPallet.SelStation = mStation;
		}
	}

	/// <summary>
	/// Labels are 1-based for display while NStation stays 0-based; 3 stations give "1", "2", "3".
	/// </summary>
	string[] Stations => Enumerable.Range(0, mPallet.Stations.Length).Select(a => (a + 1).ToString()).ToArray();
	KB40Pallet.Station Station => mPallet.Stations[NStation];
	int Id => Station.Id;

	double XPos
	{
		get => Station.Position.X;
		set => Set(value, YPos, Length, Width);
	}

	double YPos
	{
		get => Station.Position.Y;
		set => Set(XPos, value, Length, Width);
	}

	double Length
	{
		get => Station.Size.X;
		set => Set(XPos, YPos, value, Width);
	}

	double Width
	{
		get => Station.Size.Y;
		set => Set(XPos, YPos, Length, value);
	}

	/// <summary>
	/// Each property setter passes the other three current values, so only one field changes while
	/// the station keeps its Id.
	/// </summary>
	void Set( double x, double y, double dx, double dy )
	{
		var set = mPallet.Stations.ToList();
		set[ NStation ] = new KB40Pallet.Station( Id, new Size2( dx, dy ), new Point2( x, y ) );
		mPallet.Stations = set.ToArray();
	}

	void Add()
	{
		var set = mPallet.Stations.ToList();
		// The new id is one past the largest id, so ids 1 and 2 give 3, placed at (800, 800). Max
		// throws on an empty list, and the Remove guard keeps at least one station.
		int id = set.Max( a => a.Id ) + 1;
		set.Add(new KB40Pallet.Station(id, new Size2(1200, 800), new Point2(500 + id * 100, 500 + id * 100)));
		mPallet.Stations = set.ToArray();
		// Setting NStation selects the new station, refreshes the UI and updates the pallet's
		// SelStation.
		NStation = set.Count - 1;
	}

	void Remove()
	{
		var set = mPallet.Stations.ToList();
		set.RemoveAt( NStation );
		mPallet.Stations = set.ToArray();
		// The refresh runs before NStation is read, so the getter clamps the index against the
		// shorter list.
		Glob.Refresh();
		mPallet.SelStation = NStation;
	}

	void Reset()
	{
		// Separator and Cancel fall through both checks and change nothing.
		var aa = UI.PickOne( EGTag.OneStation, EGTag.FourStations, EGTag.Separator, EGTag.Cancel );
		if( aa == EGTag.OneStation )
		{
			mPallet.SetDefaultPallets( 1 );
			Glob.Refresh();
		}

		if( aa == EGTag.FourStations )
		{
			mPallet.SetDefaultPallets( 4 );
			Glob.Refresh();
		}
	}

	void SaveDefault()
	{
		var ss = mPallet.Stations.ToArray();
		ss.Save( KB40Pallet.DefaultFile );
		FX.Out( EOut.Status, 4757.XL() );
	}

	readonly KB40Pallet mPallet;
	int mStation;
}
