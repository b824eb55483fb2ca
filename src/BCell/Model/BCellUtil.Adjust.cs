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

		/// <summary>A part turned over in its box: half a turn about the X line through the box's middle (a blank lying
		/// flipped on its shelf, a part laid from a hold on the flat's bottom face)</summary>
		public static Matrix3 TurnOver(Bound3 box) => Matrix3.Rotation(box.Midpoint, Vector3.XAxis, Math.PI);
	}
}
