/*
 * Builds a WPF text block that describes a laser database page and shows how it compares with a
 * requested thickness, film and surface treatment. The first line holds the page name, gas type,
 * an optional factory tag, the process type when it is not a plain one, and gray process-option
 * flags. A star then follows if the page is used often compared with the most-used page. A second
 * line lists, in warm colors, each field that differs from the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Flux
{
	public static class CutUILib
	{
		public static TextBlock MakeComparativeTextControl(this LaserDBPage page, float reqThickness,
		                                                   Sheaf.EFilm reqFilm, Sheaf.ETreatment reqTreatment,
		                                                   int usageCountOfBestLTT)
		{
			// The block defaults to the small font, so the name run below overrides it with the
			// standard size.
			var ltt = new TextBlock { FontSize = Theme.SmallFontSize };
			// page name
			ltt.Inlines.Add(new Run(page.PageName) { FontSize = Theme.StdFontSize });
			ltt.Inlines.Add(new Run("  " + page.GasType.XL()));
			// show 'Trumpf Factory page' phrase
			if (page.Owner.Machine.IsTrumpfLaser && page.IsFactoryPage && page.PageName[7] == '4')
			{
				ltt.Inlines.Add(new Run(", " + 6397.XL()) { Foreground = Brushes.BlueViolet });
			}
			// proc type
			switch (page.ProcType)
			{
				// These process types add nothing to the text; every other type is appended in
				// gray.
				case ELaserProcessTypes.Snglofft:
				case ELaserProcessTypes.Twinofft:
				case ELaserProcessTypes.SnglofftG23:
				case ELaserProcessTypes.SnglG23:
				case ELaserProcessTypes.NoSnglGap:
					break;

				default:
					ltt.Inlines.Add(new Run(", " + page.ProcType.XL()) { Foreground = Brushes.Gray });
					break;
			}
			// proc options
			if (page.ProcOptions.HasFlag(ELaserProcessOptions.Alu_Machining))
			{
				ltt.Inlines.Add(new Run(", " + ELaserProcessOptions.Alu_Machining.XL()) { Foreground = Brushes.Gray });
			}
			if (page.ProcOptions.HasFlag(ELaserProcessOptions.UntPierc))
			{
				ltt.Inlines.Add(new Run(", " + ELaserProcessOptions.UntPierc.XL()) { Foreground = Brushes.Gray });
			}
			if (page.ProcOptions.HasFlag(ELaserProcessOptions.HDLasing))
			{
				ltt.Inlines.Add(new Run(", " + ELaserProcessOptions.HDLasing.XL()) { Foreground = Brushes.Gray });
			}
			if (page.ProcOptions.HasFlag(ELaserProcessOptions.HDLoEnd))
			{
				ltt.Inlines.Add(new Run(", " + ELaserProcessOptions.HDLoEnd.XL()) { Foreground = Brushes.Gray });
			}

			// usage cnt
			var usageCnt = page.GetUsageCount();
			// The star needs a positive best count, which also keeps the division below from
			// dividing by zero. The page's usage must also exceed 10% of the best count. For
			// example, with a best count of 200 and a usage of 50, 50 > 20, so a star is drawn at
			// 0.25 of the standard size. Usage at or above the best count is clamped to full size.
			if (usageCountOfBestLTT > 0 && usageCnt > usageCountOfBestLTT * 0.1)
			{
				ltt.Inlines.Add(new Run(" ★") { FontSize = Theme.StdFontSize * Math.Min(1.0, (double)usageCnt / usageCountOfBestLTT) });
			}
			//'add deviation
			var invDevs = new List<Run>();
			if (!page.Thickness.EQ(reqThickness))
			{
				invDevs.Add(new Run(" " + 6339.XL(UI.WithUnit(page.Thickness))) {
					Foreground = Brushes.Red,
					FontSize = Theme.SmallFontSize
				});
			}
			if (page.SurfaceTreatment != reqTreatment)
			{
				invDevs.Add(new Run(" " + 6341.XL(page.SurfaceTreatment.XL())) {
					Foreground = Brushes.OrangeRed,
					FontSize = Theme.SmallFontSize
				});
			}
			if (page.Film != reqFilm)
			{
				invDevs.Add(new Run(" " + 6340.XL(page.Film.XL())) {
					Foreground = Brushes.DarkOrange,
					FontSize = Theme.SmallFontSize
				});
			}
			if (invDevs.Count > 0)
			{
				ltt.Inlines.Add(new LineBreak());
				ltt.Inlines.AddRange(invDevs);
			}
			return ltt;
		}
	} // class
}//ns
