namespace Flux
{
	/// <summary>Keys of the labels in the standard shape editor (StdShapeEditor): the shape parameters A to G and the
	/// pattern parameters; each is a text table key, shown with .XL()</summary>
	public static class XL
	{
		public const string shapeAndPattern = "XL.shapeAndPattern";
		public const string ePattern = "XL.ePattern";
		public const string longXL_A = "XL.longXL_A";
		public const string shortXL_B = "XL.shortXL_B";
		public const string edgeXL_C = "XL.edgeXL_C";
		public const string gr8XL_D = "XL.gr8XL_D";
		public const string centerXL_E = "XL.centerXL_E";
		public const string radiusXL_F = "XL.radiusXL_F";
		public const string heightXL_G = "XL.heightXL_G";
		public const string eAngleXL = "XL.eAngleXL";
		public const string width_ = "XL.width_";
		public const string gr5 = "XL.gr5";
		public const string radius2 = "XL.radius2";
		public const string widOut = "XL.widOut";
		public const string widSpline = "XL.widSpline";
		public const string axis1 = "XL.axis1";
		public const string axis2 = "XL.axis2";
		public const string spacing = "XL.spacing";
		public const string count = "XL.count";
		public const string numRow = "XL.numRow";
		public const string numCol = "XL.numCol";
		public const string rowStep = "XL.rowStep";
		public const string colStep = "XL.colStep";
		public const string radius = "XL.radius";
		public const string angleStart = "XL.angleStart";
	}
}
