using System.Windows;
using System.Windows.Controls;

namespace Flux;

/// <summary>Placing elements on a canvas by bounds</summary>
public static class CanvasExtensions
{
    /// <summary>Puts the element (a child of the canvas) over the rectangle</summary>
    public static void Position(this Canvas canvas, FrameworkElement elem, Bound2 b)
    {
        Canvas.SetLeft(elem, b.XMin);
        Canvas.SetTop(elem, b.YMin);
        elem.Width = Math.Max(b.Width, 0);
        elem.Height = Math.Max(b.Height, 0);
    }
}
