/*
 * Fluent helpers that set a tooltip or its show delay on a WPF element and return the same element
 * for chaining.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Flux;

public static class WPFExtensions2
{
	// for dynamically constructing widgets
	public static T SetTooltip<T>(this T elem, string? text) where T : FrameworkElement
	{
		// Null text leaves any existing tooltip unchanged.
		if (text != null)
			elem.ToolTip = Markdown.Render(text, Double.NaN);

		return elem;
	}

	public static T SetTooltip<T>(this T elem, int tip) where T : FrameworkElement
	{
		elem.ToolTip = Markdown.Render(tip.XL(), Double.NaN);
		return elem;
	}

	public static T SetTooltip<T>(this T elem, InfoAttribute info) where T : FrameworkElement
	{
		if (info != null)
		{
			// Names ending in "vdwg" load a bordered vector image from the ui/info folder, and
			// other names load a raster info image. Without an image, a positive StrID supplies
			// the text instead.
			if (info.ImageFilename != null)
				elem.ToolTip = info.ImageFilename[^4..] == "vdwg"
					? UI.GetVecImageWithBorder("wad:ui/info/" + info.ImageFilename)
					: UI.GetInfoImage(info.ImageFilename).ToImage();
			else
				if (info.StrID > 0)
				elem.ToolTip = info.StrID.XL();
		}

		return elem;
	}

	public static T SetTooltipInitialShowDelay<T>(this T elem, int milliseconds) where T : DependencyObject
	{
		ToolTipService.SetInitialShowDelay(elem, milliseconds);
		return elem;
	}
}
