/*
 * Builds a dialog with a grid of palette swatches and a hex text box, both feeding one picked
 * colour that a sample border displays. Clicking a swatch picks it and rewrites the text box.
 * Typing valid hex updates the pick and sample without rewriting the box, so the user's typing is
 * not overwritten. Double-clicking a swatch picks it and closes with OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flux;

/// <summary>Dialog choosing a colour from a palette or typed as #RRGGBB. Color is the input colour if the dialog is cancelled.</summary>
public class ColorChooser : Window
{
    public ColorChooser(Window owner, Color32 input)
    {
        mInput = mPick = input;
        Owner = owner;
        Title = typeof(ColorChooser).XL();
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

        // Each swatch takes 22 plus 2 margin on each side, 26 in all, so a row holds 8 and the
        // 16-colour palette fills two rows.
        var swatches = new WrapPanel { Width = 8 * 26 };
        foreach (var c in Palette)
        {   var b = new Button { Width = 22, Height = 22, Margin = new Thickness(2), Background = c.ToBrush(), ToolTip = c.ToString() };
            b.Click += (_, _) => Pick(c);
            // Setting DialogResult to true closes the dialog, so Color then returns this pick.
            b.MouseDoubleClick += (_, _) => { Pick(c); DialogResult = true; };
            swatches.Children.Add(b);
        }
        mHex = new TextBox { Width = 80, Margin = new Thickness(4, 0, 4, 0), VerticalContentAlignment = VerticalAlignment.Center };
        // Text that does not parse leaves the last pick unchanged.
        mHex.TextChanged += (_, _) => { if (TryParse(mHex.Text, out var c)) Show(c, false); };
        mSample = new Border { Width = 40, Height = 22, BorderThickness = new Thickness(1), BorderBrush = Color32.Gray(128).ToBrush() };
        var ok = new Button { Content = 129.XL(), IsDefault = true, MinWidth = 64, Margin = new Thickness(4, 0, 0, 0) };
        ok.Click += (_, _) => DialogResult = true;
        var cancel = new Button { Content = 75.XL(), IsCancel = true, MinWidth = 64, Margin = new Thickness(4, 0, 0, 0) };
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
        foreach (var e in new UIElement[] { mSample, mHex, ok, cancel }) row.Children.Add(e);
        var stack = new StackPanel { Margin = new Thickness(8) };
        stack.Children.Add(swatches);
        stack.Children.Add(row);
        Content = stack;
        // This must come after mHex and mSample are created, because Show writes to both; it fills
        // the box and sample with the input colour.
        Show(input, true);
    }

    /// <summary>The chosen colour; the input colour unless the dialog was closed with OK</summary>
    public Color32 Color => DialogResult == true ? mPick : mInput;

    /// <summary>The colours offered as swatches</summary>
    public static readonly Color32[] Palette =
    [   Color32.Black, Color32.Gray(64), Color32.Gray(128), Color32.Gray(192), Color32.White, Color32.Red, Color32.Orange, Color32.Yellow,
        Color32.Green, Color32.Cyan, Color32.Blue, Color32.Magenta, Color32.DarkRed, Color32.DarkGreen, Color32.DarkBlue, new(128, 64, 0),
    ];

    /// <summary>Reads "#RRGGBB", "RRGGBB" or "#AARRGGBB"</summary>
    public static bool TryParse(string text, out Color32 color)
    {
        var s = (text ?? "").Trim().TrimStart('#');
        // For example, "#FF8000" trims to "FF8000", which has 6 hex digits and is accepted; null
        // text becomes "" and fails.
        bool ok = (s.Length == 6 || s.Length == 8) && s.All(Uri.IsHexDigit);
        color = ok ? new Color32(s) : Color32.Nil;
        return ok;
    }

    void Pick(Color32 c) => Show(c, true);

    void Show(Color32 c, bool setText)
    {
        mPick = c;
        mSample.Background = c.ToBrush();
        // Only RGB is written, so R=255, G=128, B=0 gives "#FF8000"; any alpha is dropped from the
        // text.
        if (setText) mHex.Text = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
    }

    readonly Color32 mInput;
    Color32 mPick;
    readonly TextBox mHex;
    readonly Border mSample;
}
