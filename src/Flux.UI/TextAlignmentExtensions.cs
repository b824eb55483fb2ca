using System.Windows;
using System.Windows.Controls;

namespace Flux
{
	/// <summary>Sets a text block's text alignment in a chain (beside PanelExtensions' Set for the other alignments).</summary>
	public static class TextAlignmentExtensions
	{
		public static T Set<T>(this T text, TextAlignment align) where T : TextBlock
		{
			text.TextAlignment = align;
			return text;
		}
	}
}
