namespace Global
{
	/// <summary>Constants the older panels import with "using static Global.Constants".</summary>
	public static class Constants
	{
		/// <summary>Text entries (src/Data/texts.txt) of the bending panels: the angle-control panel's labels, its
		/// modes' tooltips (the reasons a mode cannot be used are ACBSettings.Reason...), its errors and warnings.
		/// Shown with .XL().</summary>
		public static class B
		{
			public const int ACBSETTINGS					= 9600;
			public const int ACBELEMENTOFF					= 9601;
			public const int ACBLaserActiv					= 9602;
			public const int ACBREFERENCEACTIV				= 9603;
			public const int ACBSPRINGBACKACTIV				= 9604;
			public const int ACBSHOWALLSENSORPAIRS			= 9605;
			public const int COPYACBTOALLBENDS				= 9606;

			public const int ERROACBLASERCOLLISION			= 9610;
			public const int ERROACBCOLLISION				= 9611;
			public const int ERRORROBOTACBLASERCRASH		= 9612;
			public const int ERRORGRIPPERACBLASERCRASH		= 9613;
			public const int ERROBGACBCOLLISION				= 9614;
			public const int ERROACBHOLE					= 9615;
			public const int ERROACBREF						= 9616;
			public const int ERROACBTRACELENGTH				= 9617;
			public const int ERRORINSUFFICANTSENSOR			= 9618;
			public const int ERRORINSUFFICANTSENSORANGLE	= 9619;
			public const int ERRORINSUFFICANTSENSORALERT	= 9620;

			public const int WARNINGACBTRACELENGTH			= 9621;
			public const int WARNACBOFFRANGE				= 9622;
			public const int WARNACBFLANGE					= 9623;
			public const int WARNINGACBONELASERUSED			= 9624;
			public const int WARNINGACBSHADOW				= 9625;

			public const int INSUFFSENSORPAIRSTHICKNESS		= 9626;
			public const int INSUFFSENSORPAIR				= 9627;
			public const int INSUFFSENSORPAIRSANGLE			= 9628;
			public const int INSUFFSENSORPAIRANGLE			= 9629;
		}
	}
}
