using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Flux;

/// <summary>Chainable helpers for building WPF panels in code: adding children, grid cells, margins, visibility.</summary>
public static class PanelExtensions
{
    /// <summary>Sets the margin; named arguments set one side and keep the others.</summary>
    public static T SetMargin<T>(this T elem, double? left = null, double? top = null, double? right = null, double? bottom = null) where T : FrameworkElement
    {
        var m = elem.Margin;
        elem.Margin = new Thickness(left ?? m.Left, top ?? m.Top, right ?? m.Right, bottom ?? m.Bottom);
        return elem;
    }

    public static T Set<T>(this T elem, HorizontalAlignment align) where T : FrameworkElement
    {
        elem.HorizontalAlignment = align;
        return elem;
    }

    public static T Set<T>(this T elem, VerticalAlignment align) where T : FrameworkElement
    {
        elem.VerticalAlignment = align;
        return elem;
    }

    /// <summary>Runs the setter on the element and returns it (for setting in an initializer chain).</summary>
    public static T Set<T>(this T elem, Action<T> setter) where T : DependencyObject
    {
        setter(elem);
        return elem;
    }

    public static T Show<T>(this T elem, bool show = true) where T : UIElement
    {
        elem.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        return elem;
    }

    public static T Hide<T>(this T elem) where T : UIElement => elem.Show(false);

    /// <summary>The size the element wants with unlimited room.</summary>
    public static Size Measure(this UIElement elem)
    {
        elem.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return elem.DesiredSize;
    }

    /// <summary>An image of the bitmap, sized square when a size is given, else at its own size.</summary>
    public static Image ToImage(this BitmapSource src, double size = double.NaN)
    {
        var img = new Image { Source = src, Stretch = Stretch.Uniform, SnapsToDevicePixels = true };
        if (!double.IsNaN(size))
            img.Width = img.Height = size;
        return img;
    }

    /// <summary>The points as a WPF point collection (for polygons).</summary>
    public static PointCollection ToPoints(this IEnumerable<Point2> pts) => new(pts.Select(a => new Point(a.X, a.Y)));

    public static T Add<T>(this T panel, UIElement child) where T : Panel
    {
        panel.Children.Add(child);
        return panel;
    }

    public static DockPanel Add(this DockPanel panel, UIElement child, Dock dock)
    {
        DockPanel.SetDock(child, dock);
        panel.Children.Add(child);
        return panel;
    }

    public static Grid Add(this Grid grid, UIElement child, int row, int col = 0)
    {
        Grid.SetRow(child, row);
        Grid.SetColumn(child, col);
        grid.Children.Add(child);
        return grid;
    }

    /// <summary>Adds a new dock panel as child and hands it out.</summary>
    public static T AddCh<T>(this T panel, out DockPanel child) where T : Panel
    {
        panel.Children.Add(child = new DockPanel());
        return panel;
    }

    /// <summary>Gives an empty grid the given rows and columns of automatic size (one row by default).</summary>
    public static Grid AddCells(this Grid grid, int cols, int rows = 1)
    {
        for (var i = 0; i < rows; i++) grid.AddRow(double.NaN);
        for (var i = 0; i < cols; i++) grid.AddColumn(double.NaN);
        return grid;
    }

    /// <summary>Adds a row; a NaN height or GridUnitType.Auto makes it size to its content.</summary>
    public static Grid AddRow(this Grid grid, double height, GridUnitType type = GridUnitType.Pixel)
    {
        grid.RowDefinitions.Add(new RowDefinition { Height = Length(height, type) });
        return grid;
    }

    /// <summary>Adds a column; a NaN width or GridUnitType.Auto makes it size to its content.</summary>
    public static Grid AddColumn(this Grid grid, double width, GridUnitType type = GridUnitType.Pixel)
    {
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = Length(width, type) });
        return grid;
    }

    static GridLength Length(double v, GridUnitType type) => double.IsNaN(v) || type == GridUnitType.Auto ? GridLength.Auto : new GridLength(v, type);

    /// <summary>The first logical descendant of the given type that matches, or null.</summary>
    public static T FindLogicalChild<T>(this DependencyObject parent, Func<T, bool> match = null) where T : DependencyObject
    {
        if (parent == null) return null;
        foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
        {
            if (child is T t && (match == null || match(t))) return t;
            var found = child.FindLogicalChild(match);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>Drags the window with the mouse; does nothing when the left button is no longer down.</summary>
    public static void SafeDragMove(this Window win)
    {
        if (Mouse.LeftButton != MouseButtonState.Pressed) return;
        try { win.DragMove(); }
        catch (InvalidOperationException) { }
    }

    /// <summary>Places the window at the given offset from the main window's top-left corner, kept on the main window.</summary>
    public static void SetWindowPositionFromTopLeft(this Window win, double left, double top)
    {
        var main = BA.MainWin;
        if (main == null || main == win) return;
        var x = main.Left + left;
        var y = main.Top + top;
        if (!double.IsNaN(win.ActualWidth) && win.ActualWidth > 0)
            x = Math.Max(main.Left, Math.Min(x, main.Left + main.ActualWidth - win.ActualWidth));
        if (!double.IsNaN(win.ActualHeight) && win.ActualHeight > 0)
            y = Math.Max(main.Top, Math.Min(y, main.Top + main.ActualHeight - win.ActualHeight));
        win.Left = x;
        win.Top = y;
    }

    /// <summary>Closes the window when the user clicks in another window (it loses activation).</summary>
    public static T CloseOnClickOutside<T>(this T win) where T : Window
    {
        var closing = false;
        win.Closing += (_, _) => closing = true;
        win.Deactivated += (_, _) =>
        {
            if (!closing && win.IsVisible)
                BA.Post(() => { if (!closing) win.Close(); });
        };
        return win;
    }
}
