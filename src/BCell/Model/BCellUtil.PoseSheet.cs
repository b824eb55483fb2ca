namespace Flux
{
	public static partial class BCellUtil
	{
		/// <summary>The posed sheet moved on by the held part's transform (each piece's transform to the machine
		/// followed by xfm)</summary>
		public static FPoseSheet WithPartXfm(this FPoseSheet sheet, Matrix3 xfm)
			=> new(sheet.Entities.ToDictionary(e => e, e => new FPoseSheet.FPose(sheet[e].Xfm, sheet[e].XfmToMC * xfm)));

		extension(PartInfo info)
		{
			/// <summary>The part's weight (kg): its flat's area less its holes times its thickness and its material's density</summary>
			public double Weight => info.Owner?.BendTech is { } tech ? PartWeight(tech) : 0;
		}
	}
}
