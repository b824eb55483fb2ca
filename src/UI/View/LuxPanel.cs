using System.Windows.Forms.Integration;
using WF = System.Windows.Forms;

namespace Flux;

/// <summary>
/// The viewport: a WinForms surface (in a WPF <see cref="WindowsFormsHost"/>) that the renderer draws into. It feeds
/// the mouse to <see cref="GLMouse"/>, its size to <see cref="Lux"/>, and runs the frame timer of continuous rendering.
/// </summary>
public class LuxPanel : WindowsFormsHost
{
    public LuxPanel()
    {
        It = this;
        Surface = new WF.Panel { Dock = WF.DockStyle.Fill, BackColor = System.Drawing.Color.White };
        Child = Surface;
        Surface.MouseDown += (_, e) => { Surface.Capture = true; GLMouse.Modifiers = Keys(); GLMouse.ButtonDown(e.Button == WF.MouseButtons.Right, P(e)); };
        Surface.MouseMove += (_, e) => GLMouse.MoveTo(P(e));
        Surface.MouseUp += (_, e) => { GLMouse.ButtonUp(e.Button == WF.MouseButtons.Right, P(e)); Surface.Capture = false; };
        Surface.MouseDoubleClick += (_, e) => { if (e.Button == WF.MouseButtons.Left) GLMouse.DoubleClick(P(e)); };
        Surface.MouseWheel += (_, e) => GLMouse.Wheel(e.Delta, P(e));
        Surface.MouseLeave += (_, _) => GLMouse.Leave();
        Surface.Resize += (_, _) => Lux.SetViewport(Surface.Width, Surface.Height);
        Surface.Paint += (_, _) => _ = Lux.Frame;   // the stand-in records the frame and shows a blank surface
        mTimer.Tick += (_, _) => Lux.Tick();
        Lux.Repaint = () => Surface.Invalidate();
        Lux.AnimationChanged = () => mTimer.Enabled = Lux.ContinuousRendering;
    }

    /// <summary>The viewport of the main window.</summary>
    public static LuxPanel It { get; private set; }

    /// <summary>The surface drawn into.</summary>
    public WF.Control Surface { get; }

    private static EModifiers Keys()
        => (WF.Control.ModifierKeys.HasFlag(WF.Keys.Shift) ? EModifiers.Shift : 0)
         | (WF.Control.ModifierKeys.HasFlag(WF.Keys.Control) ? EModifiers.Control : 0);

    private static Point2 P(WF.MouseEventArgs e) => new(e.X, e.Y);

    private readonly WF.Timer mTimer = new() { Interval = 33 };
}
