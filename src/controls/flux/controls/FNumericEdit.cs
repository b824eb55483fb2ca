/*
 * A TextBox that edits a double, formats it with a set number of decimals, and reads the typed
 * text back only when focus leaves. Value returns the stored number clamped to Min and Max. Under
 * English units, linear values are multiplied by 25.4 on input and divided by 25.4 for display.
 * Both edits and the Value setter raise ValChanged with the old and new values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Flux.Controls;

public class FNumericEdit : TextBox
{
    private readonly int    mnDecimals;
    public readonly  bool   NanOK;
    private readonly double Min;
    private readonly double Max;
    private const    double Default = double.NaN;

    private double mfValue;

    private readonly bool miLinear;

    public FNumericEdit(double val, double width = double.NaN, double height = double.NaN, double min = double.NaN,
                        double max = double.NaN, int decimals = -1, bool linear = false, object? tag = null,
                        bool nanOk = false)
    {
        Tag      = tag;
        Padding  = Geo.Thk(2);
        Width    = width;
        Height   = height;
        Max      = max;
        Min      = min;
        NanOK    = nanOk;
        mfValue  = val;
        Text     = val.ToString(BA.InvariantCulture);
        // When decimals is left at -1, linear values in non-English units get 2 places and every
        // other case gets 3.
        mnDecimals = decimals == -1 ? !linear || FX.DefaultUnit == EUnit.English ? 3 : 2 : decimals;
        miLinear   = linear;
        UpdateText();

        // Handling Cut, Copy and Paste in the preview stage stops them from running, and with the
        // context menu removed the box only takes typed input.
        CommandManager.AddPreviewExecutedHandler(this,
                                                 (_, e) => e.Handled = e.Command == ApplicationCommands.Cut ||
                                                                       e.Command == ApplicationCommands.Copy ||
                                                                       e.Command == ApplicationCommands.Paste);
        ContextMenu = null;
    }

    public new FrameworkElement? Owner { get; set; }

    private int Decimals => mnDecimals;

    public event Action<FNumericEdit, double, double>? ValChanged;

    private bool BlankOnNegative { get; set; }

    /// <summary>
    /// This checks the unclamped mfValue, and it passes whenever either bound is NaN.
    /// </summary>
    private bool IsWithinRange => mfValue.Between(Min, Max) || double.IsNaN(Min) || double.IsNaN(Max);

    public double Value
    {
        get
        {
            double val = mfValue;
            if (!double.IsNaN(Min)) val = Math.Max(val, Min);
            if (!double.IsNaN(Max)) val = Math.Min(val, Max);
            return val;
        }
        set
        {
            if (mfValue.EQ(value)) return;
            double old = mfValue;
            mfValue = value;
            UpdateText();
            ValChanged?.Invoke(this, old, mfValue);
        }
    }

    private bool Linear => miLinear;

    protected override void OnGotFocus(RoutedEventArgs e)
    {
        base.OnGotFocus(e);
        SelectAll();
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        double oldVal  = mfValue;
        // Because Default is NaN, nullVal always equals Min, which is itself NaN when no minimum
        // was given.
        double nullVal = double.IsNaN(Default) ? Min : double.NaN;

        if (Text.IsBlank())
        {
            mfValue = NanOK ? double.NaN : nullVal;
        }
        else
        {
            mfValue = Text.ToDouble(nullVal);
            // For example, typing 2 in English units stores 50.8, which UpdateText divides back to
            // show 2.
            if (FX.DefaultUnit == EUnit.English && Linear) mfValue *= 25.4;
        }

        if (!oldVal.EQ(mfValue)) ValChanged?.Invoke(this, oldVal, mfValue);
        UpdateText();
    }

    private void UpdateText()
    {
        Background = IsWithinRange ? Brushes.White : FBrush.WarnCell;
        // A NaN Value returns before Text is rewritten, so the "NaN" that the constructor's
        // ToString put there is cleared at this step.
        if (Text == "NaN")
            Text = "";
        if (double.IsNaN(Value)) return;
        // Value is clamped, so an out-of-range entry is shown as the nearest bound while the
        // background warns.
        double val = Linear && FX.DefaultUnit == EUnit.English ? Value / 25.4 : Value;
        Text = val.ToS(Decimals);
        if (BlankOnNegative && val < 0) Text = "";
    }
}
