namespace Flux
{
	/// <summary>Messages to the program that started a Boost session (through the current part's response file).</summary>
	public static class FBoost
	{
		/// <summary>Tells the calling program that the settings of machine id changed (nothing outside a Boost session)</summary>
		public static void MCUpdated(string id)
		{
			var resp = Part.Current?.Info.BoostResp;
			if (FX.BoostSession && !string.IsNullOrWhiteSpace(resp))
				File.AppendAllText(resp, $"MCUPDATED|{id}{Environment.NewLine}");
		}
	}
}
