// STAND-IN for the camera image recognition. The real cell sends the camera's pictures of the blank to an outside
// vision program that finds the blank's features in them (edges, corners, holes) to correct its place before the
// robot grips it. That program is not part of this repository. This stand-in "sees" what a picture would show: the
// corners of the blank's outline that fall inside the camera's field around each image's focus.
namespace Flux
{
	/// <summary>A picture the camera takes of the blank: its focus and the height-sense point (in the flat part's
	/// frame); HRLocked: the user placed the height-sense point.</summary>
	public sealed class BCameraImage
	{
		public Point2	Focus		{ get; set; }
		public Point2	HRPoint		{ get; set; }
		public bool		HRLocked	{ get; set; }
	}

	/// <summary>The camera's field of view (mm)</summary>
	public readonly record struct CameraField(double Width, double Height);

	/// <summary>A feature found in a picture: the source, the picture's index, the point (flat part's frame).</summary>
	public sealed record BRecog(IImageRecogSrc Src, int Image, Point2 Point);

	/// <summary>Something whose blank the camera pictures (the pickup).</summary>
	public interface IImageRecogSrc
	{
		BCameraImage[]	Images			{ get; set; }
		CameraField		ImagingSize		{ get; }
		/// <summary>From the flat part's frame to the cell, where the pictures are taken</summary>
		Matrix3			ImagingPartXfm	{ get; }
		/// <summary>The features found in the pictures (found anew when the cache was cleared)</summary>
		IReadOnlyList<BRecog> Recogs	{ get; }
		void AddImage();
		void DrawCameraPos(int index);
		void SimulateToImage(int index);
	}

	/// <summary>The stand-in recognizer.</summary>
	public static class ImageRecognizer
	{
		/// <summary>The outline's corners inside the field around each image's focus</summary>
		public static List<BRecog> Recognize(IImageRecogSrc src, Pline outline)
		{
			var found = new List<BRecog>();
			if (outline == null) return found;
			var f = src.ImagingSize;
			for (int i = 0; i < src.Images.Length; i++)
			{
				var c = src.Images[i].Focus;
				var win = new Bound2(c.X - f.Width / 2, c.Y - f.Height / 2, c.X + f.Width / 2, c.Y + f.Height / 2);
				found.AddRange(outline.Nodes.Distinct().Where(win.Contains).Select(p => new BRecog(src, i, p)));
			}
			return found;
		}
	}
}
