using System.Windows;
using System.Windows.Controls;

namespace Flux;

/// <summary>Chainable setters and small helpers on WPF elements (see also PanelExtensions, WPFExtensions2)</summary>
public static class ElementExtensions
{
    public static T SetMinWidth<T>(this T elem, double width) where T : FrameworkElement
    {
        elem.MinWidth = width;
        return elem;
    }

    /// <summary>Sets the border thickness (all four sides)</summary>
    public static T SetBorder<T>(this T border, double thickness) where T : Border
    {
        border.BorderThickness = new Thickness(thickness);
        return border;
    }

    /// <summary>How long the element's tooltip stays open, in milliseconds</summary>
    public static T SetShowDuration<T>(this T elem, int ms) where T : DependencyObject
    {
        ToolTipService.SetShowDuration(elem, ms);
        return elem;
    }

    /// <summary>Calls handler when the element is clicked: Click for buttons, a left-button release over the element otherwise</summary>
    public static void AddClickHandler(this UIElement elem, RoutedEventHandler handler)
    {
        if (elem is System.Windows.Controls.Primitives.ButtonBase btn) btn.Click += handler;
        else elem.MouseLeftButtonUp += (s, e) => handler(s, e);
    }

    /// <summary>All the TreeViewItems of the tree, depth first, parents before their children</summary>
    public static IEnumerable<TreeViewItem> EnumItems(this ItemsControl tree)
    {
        foreach (var tvi in tree.Items.OfType<TreeViewItem>())
        {
            yield return tvi;
            foreach (var child in tvi.EnumItems()) yield return child;
        }
    }

    /// <summary>Adds child at (x, y) in the canvas</summary>
    public static Canvas Add(this Canvas canvas, UIElement child, double x, double y)
    {
        Canvas.SetLeft(child, x);
        Canvas.SetTop(child, y);
        canvas.Children.Add(child);
        return canvas;
    }
}
