namespace Flux
{
	/// <summary>The bending settings: the technology's own values over its press brake's.</summary>
	public partial class BendTech : ISheafSite, ISheafEditFilter
	{
		public Dictionary<SH, object> SHDict { get; set; }
		public ISheafSite SHParent => BMachine;
		public string SHName => Owner?.DisplayName;

		public BendTechSettings Settings => new(this);
		/// <summary>All the settings as the settings dialog shows them</summary>
		public Sheaf FullSettings => Settings;

		/// <summary>The angle-control settings are hidden for a brake without ACB lasers</summary>
		public Sheaf.EState GetState(SH sh)
			=> sh is SH.ACB2SensorLength or SH.ACB3SensorLength or SH.ACBErrorTolerance or SH.ACBWarnTolerance or SH.ShowBACBLaser
			   && BMachine?.HasACBLaser != true ? Sheaf.EState.Hidden : Sheaf.EState.Normal;
	}
}
