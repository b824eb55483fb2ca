namespace Flux
{
	/// <summary>Text entry numbers by name, for panels that pass them as labels and tooltips</summary>
	public static class L
	{
		public const int _130 = 130;
		public const int _131 = 131;
		public const int _1175 = 1175;
		public const int _4246 = 4246;
		public const int _4247 = 4247;
		public const int _4377 = 4377;
		public const int _4387 = 4387;
		public const int _4405 = 4405;
		public const int _4720 = 4720;
		public const int _5002 = 5002;
		public const int _5004 = 5004;
		public const int _5035 = 5035;
	}
}
