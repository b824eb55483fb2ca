namespace Flux
{
	/// <summary>Moving a part that lies on a cell item.</summary>
	public static partial class BCellUtil
	{
		/// <summary>The move, in the item's frame, that shifts a part lying on it (partXfm: the part in the item's
		/// frame, itemXfm: the item in the cell) by diff in the cell, kept in the part's plane</summary>
		public static Vector3 GetAdjustVector(Matrix3 partXfm, Matrix3 itemXfm, Vector3 diff)
		{
			var v = diff * itemXfm.GetInverse();
			var n = (Vector3.ZAxis * partXfm).Normalized();
			return v - n * v.Dot(n);
		}
	}
}
