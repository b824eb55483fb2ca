/*
 * Builds the thumbnail block's property panel: column count (1–16), aspect ratio and gutter
 * always, plus a DPI box (72–576) bound through the nested Settings path only when the data source
 * reports SupportsDpi.
 */
using System.Collections.Generic;

namespace Flux
{
	public class RIThumbnailsGlob : Glob
	{
		RIThumbnails mThumb;

		public RIThumbnailsGlob(RIThumbnails rit) : base(rit)
		{
			mThumb = rit;
		}

		public override void GetUI(List<GElement> set)
		{
			set.AddM(new GTextBox(EGTag.TNColumns, mThumb, nameof(mThumb.Columns), 1, 16, 1),
					 new GTextBox(EGTag.AspectRatio, mThumb, nameof(mThumb.Aspect), 0.1, 10, 0.1),
					 new GTextBox(EGTag.RepGutter, mThumb, nameof(mThumb.Gutter), 0, 24, 1));

			var its = mThumb.GetDataSource(mThumb.Path) as IThumbnailsSource;

			if (its != null && its.Flags.HasFlag(EThumbnailsFlags.SupportsDpi))
				set.Add(new GTextBox(EGTag.DPI, mThumb, $"{nameof(mThumb.Settings)}.{nameof(mThumb.Settings.DPI)}", 72, 576, 1));
		}
	}
}
