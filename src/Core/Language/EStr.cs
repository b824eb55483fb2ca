/*
 * Each property returns the translated text of the key "EStr." plus its own name. CallerMemberName
 * fills in the property's name when the code is compiled, so the properties call Text() with no
 * argument. The lookup runs again on every read, so nothing is cached here.
 */
using System.Runtime.CompilerServices;

namespace Flux
{
	/// <summary>Named texts of the cutting steps: each is the text table entry "EStr.Name"</summary>
	public static class EStr
	{
		public static string Attachments => Text();
		public static string DistanceFromPierce => Text();
		public static string DistanceFromPlineStartForSheetMeasurePoint => Text();
		public static string DoNotSpecifyCCAtSheetEdgeBecauseItIsIgnored => Text();
		public static string FlipSliceLineTT => Text();
		public static string LaserCutTT => Text();
		public static string NextTT => Text();
		public static string PreviousTT => Text();
		public static string SliceJointGapPartTT => Text();
		public static string SliceJointGapSheetTT => Text();
		public static string SliceLine1 => Text();
		public static string SliceLine2 => Text();
		public static string SliceOvertravelTT => Text();
		public static string StitchCutTT => Text();

		/// <summary>
		/// XL returns a key it cannot find unchanged, so a missing entry shows as the raw
		/// "EStr.Name" key.
		/// </summary>
		static string Text([CallerMemberName] string name = "") => ("EStr." + name).XL();
	}
}
