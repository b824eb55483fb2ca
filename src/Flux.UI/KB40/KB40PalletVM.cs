namespace Flux;

/// <summary>Shows a KB40 pallet: the frame, the stations (the selected one highlighted) and the parts' stacks (red
/// when not ready).</summary>
public class KB40PalletVM : VModel
{
	public KB40PalletVM(KB40Pallet pallet) : base(pallet) => mPallet = pallet;

	public override void Draw()
	{
		Lux.Layer = ELayer.Model;
		Lux.Color = Color32.Gray(120);
		foreach (var e in KB40Pallet.FrameDwg.E2Plines) Lux.DrawPline(e.Pline);
		for (int i = 0; i < mPallet.Stations.Length; i++)
		{
			var s = mPallet.Stations[i];
			Lux.Color = i == mPallet.SelStation ? Color32.Yellow : Color32.Gray(160);
			Lux.DrawRectangle(s.Bound);
			Lux.DrawBillboardText(s.Id.ToString(), s.Position, 14);
		}
		for (int i = 0; i < mPallet.Parts.Count; i++)
		{
			var d = mPallet.Parts[i];
			Lux.Color = d.State != KB40Pallet.EState.Ready ? Color32.Red : i == mPallet.SelPart ? Color32.Yellow : Color32.Blue;
			var fp = d.Footprint();
			Lux.Draw(EDraw.LineLoop, fp);
		}
	}

	readonly KB40Pallet mPallet;
}
