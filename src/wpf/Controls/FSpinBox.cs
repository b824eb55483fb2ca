using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Flux.Controls;

/// <summary>A number box with up/down arrows. Value is in model units; the box shows Value * scale (mm or inch,
/// degrees for angles) and takes typed numbers or expressions (DEval, with units). Arrows, the wheel and the Up/Down
/// keys step by Step shown units (with SpeedModifiers: Shift ten times, Ctrl a tenth). Min and Max (model units, NaN
/// for none) clamp. ValueChanged fires when the user changes the value (on Enter or leaving the box, or on each valid
/// keystroke with updateOnType), not when the program sets it.</summary>
public class FSpinBox : UserControl
{
    public FSpinBox(double value, double min, double max, double step, double scale, bool varying = false, int decimals = -1,
        EGTag tag = EGTag.None, bool updateOnType = false)
    {
        mValue = value;
        mMin = min;
        mMax = max;
        mStep = double.IsNaN(step) || step <= 0 ? 1 : step;
        mScale = scale == 0 || double.IsNaN(scale) ? 1 : scale;
        mDecimals = decimals < 0 ? 3 : decimals;
        mVarying = varying;
        mUpdateOnType = updateOnType;
        if (tag != EGTag.None) Tag = tag;

        mBox = new TextBox
        {
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            Padding = new Thickness(1),
            MinWidth = 50,
            VerticalContentAlignment = VerticalAlignment.Center,
            Tag = tag,
        };
        var up = MakeArrow(true);
        var down = MakeArrow(false);
        var arrows = new Grid { Width = 14 }.AddRow(1, GridUnitType.Star).AddRow(1, GridUnitType.Star).Add(up, 0).Add(down, 1);
        var dock = new DockPanel().Add(arrows, Dock.Right);
        dock.Children.Add(mBox);
        Content = dock;
        Background = Brushes.White;
        Focusable = true;

        ShowValue();
        mBox.TextChanged += (_, _) => { if (mUpdateOnType && !mShowing) Commit(false); };
        mBox.LostKeyboardFocus += (_, _) => Commit(true);
        mBox.GotKeyboardFocus += (_, _) => mBox.SelectAll();
        mBox.PreviewKeyDown += OnKey;
        MouseWheel += (_, e) =>
        {
            if (!IsKeyboardFocusWithin) return;
            StepBy(Math.Sign(e.Delta));
            e.Handled = true;
        };
        GotKeyboardFocus += (_, e) => { if (e.NewFocus == this) mBox.Focus(); };
    }

    /// <summary>Fires when the user has changed Value</summary>
    public event EventHandler ValueChanged;

    /// <summary>The value in model units; setting it shows it without firing ValueChanged</summary>
    public double Value
    {
        get => mValue;
        set
        {
            mValue = value;
            mVarying = false;
            ShowValue();
        }
    }

    /// <summary>An empty box is accepted as NaN (else it restores the value)</summary>
    public bool NanOK { get; set; }

    /// <summary>Shift and Ctrl change the step of arrows, wheel and keys (ten times, a tenth)</summary>
    public bool SpeedModifiers { get; set; }

    /// <summary>Stops the box from sending its text to the value: set while its panel is rebuilt, so that losing the focus
    /// does not write a half-typed number</summary>
    public bool NoUpdates { get; set; }

    /// <summary>Set while the panel copies the model into the box (a program change, not the user's)</summary>
    public bool InDataToScreen { get; set; }

    public void SetMinMax(double min, double max)
    {
        mMin = min;
        mMax = max;
        var clamped = Clamp(mValue);
        if (!clamped.Equals(mValue)) Value = clamped;
    }

    double Clamp(double v)
    {
        if (double.IsNaN(v)) return v;
        if (!double.IsNaN(mMin)) v = Math.Max(v, mMin);
        if (!double.IsNaN(mMax)) v = Math.Min(v, mMax);
        return v;
    }

    void ShowValue()
    {
        mShowing = true;
        mBox.Text = mVarying ? "" : double.IsNaN(mValue) ? "" : (mValue * mScale).ToS(mDecimals);
        mShowing = false;
    }

    /// <summary>Reads the typed text; on final a bad text is replaced by the value again</summary>
    void Commit(bool final)
    {
        if (NoUpdates || mShowing) return;
        double v;
        if (string.IsNullOrWhiteSpace(mBox.Text))
        {
            if (mVarying || !NanOK)
            {
                if (final) ShowValue();
                return;
            }
            v = double.NaN;
        }
        else if (new DEval { Degrees = true }.Evaluate(mBox.Text, out var shown) == DEval.EStatus.OK)
            v = Clamp(shown / mScale);
        else
        {
            if (final) ShowValue();
            return;
        }
        Change(v, final);
    }

    void Change(double v, bool show)
    {
        var changed = mVarying || !(v.Equals(mValue) || Math.Abs(v - mValue) * mScale < Math.Pow(10, -mDecimals) / 2);
        mValue = v;
        mVarying = false;
        if (show) ShowValue();
        if (changed && !InDataToScreen) ValueChanged?.Invoke(this, EventArgs.Empty);
    }

    void StepBy(int dir)
    {
        if (dir == 0 || NoUpdates) return;
        var step = mStep;
        if (SpeedModifiers)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) step *= 10;
            else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) step /= 10;
        }
        var shown = double.IsNaN(mValue) || mVarying ? 0 : mValue * mScale;
        shown = Math.Round((shown + dir * step) / step) * step;
        Change(Clamp(shown / mScale), true);
        mBox.SelectAll();
    }

    void OnKey(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Up: StepBy(1); e.Handled = true; break;
            case Key.Down: StepBy(-1); e.Handled = true; break;
            case Key.Enter: Commit(true); break;
            case Key.Escape: ShowValue(); break;
        }
    }

    RepeatButton MakeArrow(bool up)
    {
        var h = 4.0;
        var arrow = new System.Windows.Shapes.Polygon
        {
            Points = up ? new PointCollection { new(0, h), new(h, 0), new(2 * h, h) } : new PointCollection { new(0, 0), new(2 * h, 0), new(h, h) },
            Fill = Brushes.DimGray,
        };
        var b = new RepeatButton { Content = arrow, Focusable = false, Padding = new Thickness(0), BorderThickness = new Thickness(0), Background = Brushes.Transparent };
        b.Click += (_, _) =>
        {
            StepBy(up ? 1 : -1);
            if (IsKeyboardFocusWithin) mBox.SelectAll();
        };
        return b;
    }

    readonly TextBox mBox;
    readonly double mStep, mScale;
    readonly int mDecimals;
    readonly bool mUpdateOnType;
    double mValue, mMin, mMax;
    bool mVarying, mShowing;
}
