/*
 * Borderless, semi-transparent popup with an indeterminate progress bar. Once its content has
 * rendered, it runs the glob's Do on a thread-pool task, awaits it, and closes. A ShowDialog call
 * on it therefore blocks the caller until the gripper request finishes.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flux {

  class GripperToolProgressWin : Window {

    public readonly BGripperToolGlob Glob;
    readonly ProgressBar Bar;

    public GripperToolProgressWin(BGripperToolGlob glob) {
      Glob = glob;
      WindowStyle = WindowStyle.None;
      AllowsTransparency = true;
      Background = Brushes.Transparent;
      ShowInTaskbar = false;
      SizeToContent = SizeToContent.WidthAndHeight;
      ResizeMode = ResizeMode.NoResize;
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
      var grid = new StackPanel() { Margin = new(12) };
      grid.Children.Add(Bar = new() {
        Width = 320, Margin = new(0, 4, 0, 0),
        Height = 8,
        Minimum = 0, Maximum = 1,
        IsIndeterminate = true
      });
      Content = new Border() {
        CornerRadius = new(3),
        Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)),
        Child = grid
      };
    }
    /// <summary>
    /// The await resumes on the UI thread's context, so Close runs on the window's own thread.
    /// </summary>
    protected override async void OnContentRendered(System.EventArgs e) {
      await Task.Run(() => Glob.Do());
      Close();
    }
  }
}
