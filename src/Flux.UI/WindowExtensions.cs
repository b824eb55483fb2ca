using System.Windows;

namespace Flux;

/// <summary>Window behaviours set up in one call: remembered position and size, mouse resizing.</summary>
public static class WindowExtensions
{
    /// <summary>Window places by key, kept between sessions</summary>
    [PStatic]
    static Dictionary<string, Rect> sPlaces = new();

    /// <summary>Puts the window where the window of that key was last closed (with size: at its size too) and remembers
    /// where it is when it closes</summary>
    public static T RememberPos<T>(this T win, string key, bool size) where T : Window
    {
        if (sPlaces.TryGetValue(key, out var r))
        {   win.WindowStartupLocation = WindowStartupLocation.Manual;
            win.Left = r.Left;
            win.Top = r.Top;
            if (size && r.Width > 0 && r.Height > 0)
            {   win.Width = r.Width;
                win.Height = r.Height;
            }
        }
        win.Closing += (_, _) => sPlaces[key] = new Rect(win.Left, win.Top, win.ActualWidth, win.ActualHeight);
        return win;
    }

    /// <summary>Lets the user resize the window with the mouse (by its grip: the windows have no frame)</summary>
    public static T Resizeable<T>(this T win) where T : Window
    {
        win.ResizeMode = ResizeMode.CanResizeWithGrip;
        return win;
    }
}
