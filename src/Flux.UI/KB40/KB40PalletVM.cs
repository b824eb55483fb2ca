namespace Flux;

/// <summary>Shows a KB40 pallet: the frame, and as children the stations (the selected one highlighted; a pick selects
/// the station panel's proxy) and the parts' stacks (red when not ready; a pick selects the stack).</summary>
public class KB40PalletVM : VModel
{
	public KB40PalletVM(KB40Pallet pallet) : base(pallet) => mPallet = pallet;

	public override void Draw()
	{
		Lux.Layer = ELayer.Model;
		Lux.Color = Color32.Gray(120);
		foreach (var e in KB40Pallet.FrameDwg.E2Plines) Lux.DrawPline(e.Pline);
	}

	public override VModel GetChildVM(int n)
	{
		int ns = mPallet.Stations.Length;
		if (n < ns)
		{
			while (mStations.Count <= n)
			{
				int i = mStations.Count;
				mStations.Add(new TrimObjVM(new KB40StationProxy { Pallet = mPallet }, () => DrawStation(i)));
			}
			return mStations[n];
		}
		if (n - ns >= mPallet.Parts.Count) return null;
		var d = mPallet.Parts[n - ns];
		return mStacks.TryGetValue(d, out var vm) ? vm : mStacks[d] = new TrimObjVM(d, () => DrawStack(d));
	}

	void DrawStation(int i)
	{
		if (i >= mPallet.Stations.Length) return;
		var s = mPallet.Stations[i];
		Lux.Color = i == mPallet.SelStation ? Color32.Yellow : Color32.Gray(160);
		Lux.DrawRectangle(s.Bound);
		Lux.DrawBillboardText(s.Id.ToString(), s.Position, 14);
	}

	void DrawStack(KB40Pallet.Data d)
	{
		Lux.Color = d.State != KB40Pallet.EState.Ready ? Color32.Red : mPallet.Parts.IndexOf(d) == mPallet.SelPart ? Color32.Yellow : Color32.Blue;
		Lux.Draw(EDraw.LineLoop, d.Footprint());
	}

	readonly KB40Pallet mPallet;
	readonly List<VModel> mStations = [];
	readonly Dictionary<KB40Pallet.Data, VModel> mStacks = [];
}
