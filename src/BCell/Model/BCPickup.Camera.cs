using System.Collections.Immutable;

namespace Flux
{
	/// <summary>The camera's pictures of the blank before it is picked, on its shelf or on the light box.</summary>
	public partial class BCPickup : IImageRecogSrc
	{
		/// <summary>The blank is laid on a light box to be pictured: setting it takes the cell's light box (placing one
		/// if the cell has none)</summary>
		public bool UseLightTable
		{
			get => BackLight != null;
			set
			{
				if (value == UseLightTable) return;
				if (!value) { BackLight = null; return; }
				var box = Cell.Components.FirstOrDefault(a => a.Item is BLightBox);
				if (box == null) Cell.Components.Add(box = BCComponent.AutoPlace(Cell, BLightBox.All[0]));
				BackLight = box;
			}
		}

		public BCameraImage[] Images
		{
			get => mImages;
			set { mImages = value ?? []; Cell.Recogs = Cell.Recogs.RemoveAll(a => a.Src == this); }
		}
		BCameraImage[] mImages = [];

		public CameraField ImagingSize => Cell.CameraField;

		/// <summary>The blank where it is pictured: on the light box's glass, else on its shelf</summary>
		public Matrix3 ImagingPartXfm
			=> UseLightTable ? PartLightXfm * Matrix3.Translation(Vector3.ZAxis * BackLight.Item.Size.Z) * BackLight.Xfm : PartXfm;

		public IReadOnlyList<BRecog> Recogs
		{
			get
			{
				var mine = Cell.Recogs.Where(a => a.Src == this).ToList();
				if (mine.Count > 0 || mImages.Length == 0) return mine;
				mine = ImageRecognizer.Recognize(this, BCellUtil.Outline(Tech));
				Cell.Recogs = Cell.Recogs.AddRange(mine);
				return mine;
			}
		}

		/// <summary>Adds a picture: the first at the blank's middle, the next at the outline corner farthest from the
		/// pictures already taken</summary>
		public void AddImage()
		{
			var outline = BCellUtil.Outline(Tech);
			Point2 focus = outline == null ? Point2.Zero : outline.Bound.Midpoint;
			if (mImages.Length > 0 && outline != null)
				focus = outline.Nodes.OrderByDescending(p => mImages.Min(a => a.Focus.DistTo(p))).First();
			Images = [.. mImages, new BCameraImage { Focus = focus, HRPoint = focus }];
		}

		/// <summary>Draws the field of the picture in the cell</summary>
		public void DrawCameraPos(int index)
		{
			if (index < 0 || index >= mImages.Length) return;
			var c = mImages[index].Focus;
			var f = ImagingSize;
			var m = ImagingPartXfm;
			Lux.Draw(EDraw.LineLoop, new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) }
				.Select(a => new Point3(c.X + a.Item1 * f.Width / 2, c.Y + a.Item2 * f.Height / 2, 0) * m));
			Lux.Draw(EDraw.Nodes, Recogs.Where(a => a.Image == index).Select(a => (Point3)a.Point * m));
		}

		/// <summary>Shows the cell as the picture is taken: the robot above the blank, before it picks it</summary>
		public void SimulateToImage(int index)
		{
			if (index >= 0 && index < mImages.Length) Tech.SimulateTo(this, EBPhase.Pick);
		}
	}
}
