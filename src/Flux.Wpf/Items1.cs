/*
 * Small WPF helpers: scoped disposables that blur a window or show a wait cursor, a palette of
 * brushes, and a builder for nested menus. The disposables are meant for using blocks and undo
 * their change on Dispose. Hourglass counts live instances, so nested scopes switch the cursor
 * only at the outermost level. FBrush fills most properties in Init, while a few textured brushes
 * are created lazily on first read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Flux;

public sealed class Blurrer : IDisposable
{
    private readonly Window mWin;

    public Blurrer(Window win, int radius = 5)
    {
        mWin = win;
        // A null window is accepted, and then both the constructor and Dispose do nothing.
        if (mWin != null) mWin.Effect = new BlurEffect { Radius = radius };
    }

    public void Dispose()
    {
        // Clearing sets Effect to null rather than restoring any earlier effect.
        if (mWin != null) mWin.Effect = null;
    }
}

public sealed class Hourglass : IDisposable
{
    private static int cAlive;

    public Hourglass() : this(Cursors.Wait, System.Windows.Forms.Cursors.WaitCursor)
    { }
    public Hourglass(Cursor cursor, System.Windows.Forms.Cursor fcursor)
    {
        // Only the first live instance changes cursors. For example, two nested hourglasses set
        // the wait cursor once, and the inner Dispose drops the count to 1 without touching it.
        if (++cAlive != 1) return;
        if (BA.MainWin != null)
            BA.MainWin.Cursor = cursor;
        if (LuxPanel.It?.Surface != null)
            LuxPanel.It.Surface.Cursor = fcursor;
		if (CmdBar.It != null)
			CmdBar.It.Cursor = Cursors.Wait;

		if (JobBar.It != null)
			JobBar.It.Cursor = Cursors.Wait;
	}
    public void Dispose()
    {
        // The arrow cursor returns only when the last instance is disposed. The count relies on
        // exactly one Dispose per construction.
        if (--cAlive != 0) return;
        if (BA.MainWin != null)
            BA.MainWin.Cursor = Cursors.Arrow;
        if (LuxPanel.It?.Surface != null)
            LuxPanel.It.Surface.Cursor = System.Windows.Forms.Cursors.Arrow;
		if (CmdBar.It != null)
			CmdBar.It.Cursor = Cursors.Arrow;

		if (JobBar.It != null)
			JobBar.It.Cursor = Cursors.Arrow;
	}
}

public static class FBrush
{
    public static Brush CtrlBgrd { get; private set; }
    public static Brush InchFgrd { get; private set; }
    public static Brush InchBgrd { get; private set; }
    public static Brush CtrlBorder { get; private set; }
    public static Brush CtrlErrBgrd { get; private set; }
    public static Brush CtrlSelBgrd { get; private set; }
    public static Brush CtrlMouseoverBgrd { get; private set; }
    public static Brush DlgBorder { get; private set; }
    private static Brush mDlgBgrd;
    /// <summary>
    /// Created on first read, so it needs no Init call.
    /// </summary>
    public static Brush DlgBgrd => mDlgBgrd ??= UI.MakeTexBrush("dlgbgrd");
    private static Brush mUsedTool;
	private static Brush mUnusedSelectedTool;
    public static Brush UsedTool => mUsedTool ??= UI.MakeTexBrush("lightblue-hatch");
    public static Brush UnusedSelectedTool => mUnusedSelectedTool ??= UI.MakeTexBrush("gray-blue-hatch");
	public static Brush GridLines { get; private set; }
	public static Brush GrayText { get; private set; }
    public static Brush ErrorCell { get; private set; }
	public static Brush WarnCell { get; private set; }
	public static Brush SuppressCell { get; private set; }
    public static Brush CellSelected { get; private set; }
    public static Brush ErrorCellSelected { get; private set; }
	public static Brush WarnCellSelected { get; private set; }
	public static Brush SuppressCellSelected { get; private set; }
    public static Brush CellBorder { get; private set; }
    public static Brush ErrorText { get; private set; }
    public static Brush WarningText { get; private set; }
    public static Brush GroupDivBgrd { get; private set; }
    public static Brush GroupDivText { get; private set; }
    public static Brush NearWhite { get; private set; }
    public static Brush TitleBgrd { get; private set; }
	public static Brush TooltipGridlines { get; private set; }
	public static Brush TranslucentBgrd { get; private set; }
	public static Brush TranslucentHitTest { get; private set; }
    public static Brush RowSelected { get; private set; }
    public static Brush RowFocused { get; private set; }


    /// <summary>
    /// Must run before the auto-properties are read, because they hold null until then.
    /// </summary>
    internal static void Init()
    {
        CtrlBgrd = BA.Clr(0xec, 0xec, 0xec).ToBrush();
        InchBgrd = BA.Clr(192, 255, 0).ToBrush();
        InchFgrd = BA.Clr(64, 128, 0).ToBrush();
        CtrlSelBgrd = BA.Clr(0xffadd6ff).ToBrush();
        CtrlErrBgrd = BA.Clr(0xed, 0x85, 0x27).ToBrush();
        CtrlMouseoverBgrd = BA.Clr(200, 206, 255).ToBrush();
        CtrlBorder = Color32.Gray(172).ToBrush();
        ErrorText = BA.Clr(0xc0, 0x00, 0x20).ToBrush();
        WarningText = BA.Clr(0xe0, 0xe0, 0x80).ToBrush();
        GroupDivBgrd = BA.Clr(96, 96, 103).ToBrush();
        NearWhite = BA.Clr(240, 240, 246).ToBrush();
        DlgBorder = BA.Clr(96, 96, 103).ToBrush();
        GridLines = BA.Clr(180, 180, 189).ToBrush();
        GrayText = BA.Clr(128, 128, 132).ToBrush();
        // Shares the NearWhite brush instance.
        GroupDivText = NearWhite;
        TitleBgrd = Color32.Gray(51).ToBrush();
        TooltipGridlines = Color32.Gray(192).ToBrush();
        // An alpha of 216 out of 255 lets what lies behind show through slightly.
        TranslucentBgrd = (Theme.ScreenBgrd).WithAlpha(216).ToBrush();
		// An alpha of 1 out of 255 leaves it nearly invisible while still being a non-null fill.
		TranslucentHitTest = (Theme.ScreenBgrd).WithAlpha(1).ToBrush();

		WarnCell = BA.Clr(216, 216, 61).ToBrush();
        ErrorCell = BA.Clr(0xed, 0x85, 0x27).ToBrush();
		SuppressCell = BA.Clr(128,224,0xff).ToBrush();
		WarnCellSelected = UI.MakeTexBrush("warningcell");
        ErrorCellSelected = UI.MakeTexBrush("errorcell");
		SuppressCellSelected = UI.MakeTexBrush("suppresscell");
        CellSelected = UI.MakeTexBrush("selectcell");
        CellBorder = UI.MakeBrush(0xff888890);
        RowFocused = BA.Clr(0xffd1e8ff).ToBrush();
        RowSelected = BA.Clr(0xffe0f0ff).ToBrush();
    }
}

/// <summary>
/// Builds nested menus with a stack. Push opens a submenu under the current one, or at the top
/// level when none is open, and Pop closes it.
/// </summary>
public class MenuBuilder
{
    private readonly Menu mMenu;
    private readonly Stack<MenuItem> mItems = new();

    public MenuBuilder(Menu menu)
    {
        mMenu = menu;
    }

    public MenuBuilder Push(EGTag name)
    {
        var item = new MenuItem { Header = name.XL() };
        if (mItems.Count == 0)
            mMenu.Items.Add(item);
        else
            mItems.Peek().Items.Add(item);

        mItems.Push(item);

        return this;
    }

    public MenuBuilder AddSep()
    {
        // Requires an open Push; on an empty stack, Peek throws InvalidOperationException.
        mItems.Peek().Items.Add(new Separator());
        return this;
    }

    public MenuBuilder Add(EGTag name, string tag, string? gestureText = null)
    {
        // Tag carries the command string. gestureText is only displayed beside the item; no key
        // binding is created.
        var item = new MenuItem{Header=name.XL(), Tag=tag, InputGestureText = gestureText};
        mItems.Peek().Items.Add(item);
        return this;
    }

    public MenuBuilder Pop()
    {
        mItems.Pop();
        return this;
    }
}
