namespace Flux
{
	/// <summary>What the blade holder of a panel bender is fitted with (the setting ZBWConfig): the ZBW blade
	/// carriers, the back gauge and the angle-control (ACB) sensors of the upper and lower blade.</summary>
	public class FZBWConfig
	{
		public bool ZBWInstalled;
		public int ZBWCarriers = 2;
		public bool BGInstalled = true;
		public bool ACBUInstalled;
		public bool ACBLInstalled;

		/// <summary>Makes the settings consistent: carriers only with the ZBW (1 to 4 of them), and the lower ACB
		/// sensor only beside the upper one</summary>
		public void Sanitize()
		{
			ZBWCarriers = ZBWInstalled ? Math.Clamp(ZBWCarriers, 1, 4) : 0;
			if (!ACBUInstalled) ACBLInstalled = false;
		}
	}
}
