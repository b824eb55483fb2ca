using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Flux
{
    /// <summary>Calls a handler when a mouse button goes down anywhere in the program outside an element (a floating
    /// bar collapsing when the user clicks elsewhere), unless IsDisabled. The handler gets the mouse event and returns
    /// true if it acted.</summary>
    public class OnClickOutside : IDisposable
    {
        public OnClickOutside(FrameworkElement owner, Func<MouseButtonEventArgs, bool> handler)
        {
            mOwner = owner;
            mHandler = handler;
            InputManager.Current.PostProcessInput += OnInput;
        }

        public bool IsDisabled { get; set; }

        void OnInput(object sender, ProcessInputEventArgs e)
        {
            if (IsDisabled || !mOwner.IsVisible || e.StagingItem.Input is not MouseButtonEventArgs m || m.RoutedEvent != Mouse.MouseDownEvent)
                return;
            if (m.OriginalSource is DependencyObject d && IsWithin(d))
                return;
            mHandler(m);
        }

        bool IsWithin(DependencyObject d)
        {
            if (d is Visual v && (v == mOwner || mOwner.IsAncestorOf(v)))
                return true;
            return d is FrameworkElement fe && Window.GetWindow(fe) is Window w && w == mOwner;
        }

        public void Dispose() => InputManager.Current.PostProcessInput -= OnInput;

        readonly FrameworkElement mOwner;
        readonly Func<MouseButtonEventArgs, bool> mHandler;
    }
}
