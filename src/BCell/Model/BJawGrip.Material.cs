namespace Flux
{
	/// <summary>The material the jaws close on.</summary>
	public partial class BJawGrip
	{
		/// <summary>Do the jaws close on material where src holds the blank for op: does the footprint's middle (in the
		/// flat part's frame) lie on the part, clear of holes? show: writes how many of its middle and corners do</summary>
		public bool CheckMaterial(BendOp op, IGripSource src, bool show)
		{
			if (src == null || op?.Tech is not { } tech || BCellUtil.Outline(tech) is not { } outline) return false;
			var holes = BCellUtil.Holes(tech).ToList();
			var b = FPBound;
			Point2[] pts = [new(0, 0), new(b.XMin, b.YMin), new(b.XMax, b.YMin), new(b.XMax, b.YMax), new(b.XMin, b.YMax)];
			var on = pts.Select(p => (Point2)(p * src.GripperHoldXfm)).Select(p => outline.QContains(p) && !holes.Any(h => h.QContains(p))).ToList();
			if (show) FX.Out(EOut.MessageLine, $"{Name}: {on.Count(a => a)} of {on.Count} points of the jaws on material");
			return on[0];
		}
	}
}
