/*
 * Base for interactive modes that take input from the mouse and from typed boxes in the mode bar,
 * moving through a fixed number of phases until Completed runs. Attach hooks up mouse events, a
 * drawing view model and the panel, and Detach undoes each of these. A static count of running
 * widgets keeps picking disabled until the last one detaches. Phase changes are mirrored to the
 * panel, and Enter, clicks or typing drive the widget to completion and then back to RestartPhase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Flux;
using static Flux.Theme;

internal abstract class Widget
{
	public readonly int IDPrompt;
	public readonly EMode Mode;
	public readonly int IDInput;
	public readonly EWidgetInput[] IType;
	public readonly double[] Arg;
	public string[] TArg;
	private bool mKeyboardMode;
	protected bool KeyboardMouseTandem, ManualPhase, CtrlClickFinish, UndoMark;
	protected int RestartPhase;
	protected ModeBar Panel;
	protected readonly int CPhases;
	private static int sRunning;
	protected VModel? VM;
	public abstract void Draw();
	public abstract void OnMouse(EMouse evt);
	protected abstract void Completed();

	public virtual void Attach()
	{
		KeyboardMode = false;
		GLMouse.Register(OnMouse, EMouse.Down | EMouse.Move | EMouse.Up | EMouse.Leave);
		VM = new WidgetVModel(this);
		MiscActors.Add(VM);
		(Panel = ModeBar.It).SetWidget(this);
		FocusOnPanel(false);
		// DwgPick does not count toward Running, so its Detach alone never holds picking off for
		// other widgets.
		if (this is not DwgPick)
			++sRunning;
		Lux.DisablePick = true;
		if (this is not EntSelectorToModify && this is not DwgPick)
			BHub.ClearSelection();
	}
	public virtual void Detach()
	{
		if (this is not DwgPick)
			--sRunning;

		if (sRunning == 0)
			Lux.DisablePick = false;

		KeyboardMode = true;
		GLMouse.Unregister(OnMouse);
		if (VM != null)
		{
			MiscActors.Remove(VM);
			VM = null;
		}
		Panel.SetWidget(null);
		if (this is not EntSelectorToModify && this is not DwgPick)
			BHub.ClearSelection();
	}

	/// <summary>
	/// Converts a box's value for display: distances by the unit scale, angles from radians to
	/// degrees (π/2 gives 90). Out-of-range boxes and other types use 1.
	/// </summary>
	public double GetScale(int box)
		=> box < 0 || box >= IType.Length ? 1
		: IType[box] switch
		{
			EWidgetInput.Distance => UI.UnitScale,
			EWidgetInput.Angle => 180 / Math.PI,
			_ => 1
		};
	
	protected static double 	AnInch => UI.Metric ? 25 : 25.4;
	public static		 bool 	Running => sRunning > 0;

	public bool KeyboardMode
	{
		get => mKeyboardMode;
		set
		{
			// With KeyboardMouseTandem set, the stored mode stays false, but the cursor still
			// follows the requested value.
			mKeyboardMode = !KeyboardMouseTandem && value;
			LuxPanel.It.Surface.Cursor = value ? System.Windows.Forms.Cursors.Arrow : UI.EmptyCursor;
			Redraw();
		}
	}

	private int	mPhase;
	protected int Phase
	{
		get => mPhase;
		set
		{
			if (mPhase != value)
			{
				mPhase = value;
				if (!ManualPhase)
					Panel.Phase = mPhase;
			}
		}
	}
	protected void FocusOnPanel(bool typing)
	{
		Keyboard.Focus(null);
		if (typing) Panel.FocusOnFirstBox();
		else if (BA.MainWin != null) BA.MainWin.Focus();
	}

	internal bool PhaseZero => Phase == 0;
	protected bool TypingShiftsPhase = true;
	protected string PhaseNeutralBoxes = "";
	internal void PanelTypedIn(int box)
	{
		// Box indexes are matched as digit characters; for example, box 3 is neutral when the
		// string contains '3'. Any other typing jumps to the last phase, so CPhases 3 gives phase
		// 2.
		if (TypingShiftsPhase && !PhaseNeutralBoxes.Contains((char)('0' + box)))
			Phase = CPhases-1;

		if (IType[box] == EWidgetInput.Text)
			TypedIn(box, TArg[box]);
		else TypedIn(box, Arg[box]);

		Redraw();
	}

	protected internal virtual void PanelKeyPressed(Key key)
	{
		if (key is Key.Enter)
		{
			RunCompleted();
			Phase = RestartPhase;
			FocusOnPanel(true);
		}
		else if (key == Key.Escape)
		{
			Phase = 0;
			KeyboardMode = false;
			FocusOnPanel(false);
		}
	}

	protected internal virtual void PanelButtonClicked(int box) { }

	protected void Redraw()
	{
		VM?.Redraw();
	}

	protected void RunCompleted()
	{
		Completed();
		if (UndoMark)
			Undo.Mark(Mode.XL());
	}

	protected void SetInputType(int n, EWidgetInput type)
	{
		IType		 [n] = type;
		// TArg is reallocated to Arg's length each time a box becomes Text, which drops earlier
		// text. It stays null until that happens, and PanelTypedIn reads it only for Text boxes.
		if (type == EWidgetInput.Text)
			TArg = new string[Arg.Length];
	}

	protected void Set(int n, Point2  pt, bool click) { Panel.Set(n, pt.X, click); Panel.Set(n+1, pt.Y, click); }
	protected void Set(int n, Vector2 vec, bool click) { Panel.Set(n, vec.X, click); Panel.Set(n+1, vec.Y, click); }
	protected void Set(int n, double d, bool click) => Panel.Set(n, d, click);
	protected virtual void TypedIn(int box, double value)  { }
	protected virtual void TypedIn(int box, string value)  { }

	protected Widget(EMode mode, int phases, int prompt, int input)
	{
		// mPhase is already 0, so the setter does nothing here, and Panel, still unset, is not
		// touched.
		Phase			 =  0;
		CPhases			 =  phases;
		IDPrompt		 = prompt;
		IDInput			 =	input;
		Mode			 =	mode;
		// The number of parts in the input string sets how many boxes Arg and IType hold.
		string[] 	strs =  input.XLSplit();
		Arg				 =  new double[strs.Length];
		IType			 =  new EWidgetInput[strs.Length];
		for (int k = 0; k < strs.Length; ++k)
			Arg[k] = 0;
	}
}

internal class WidgetVModel : VModel
{
	private readonly Widget mOwner;
	private VModel? mChild;

	internal WidgetVModel(Widget owner) : base(null)
	{
		mOwner = owner;
	}

	protected override void OnShow()
	{
		Lux.UIScene.PWatch(OnScenePropChanged);
	}

	protected override void OnHide()
	{
		Lux.UIScene.PUnwatch(OnScenePropChanged);
	}

	private void OnScenePropChanged(object obj, EProp prop)
	{
		// Only transform changes of the UI scene trigger a redraw.
		if (prop == EProp.Xfm)
			Redraw();
	}

	public override void Draw()
	{
		var layer = Lux.Layer;
		// Drawing happens on the widget layer, and the previous layer is restored afterwards.
		Lux.Layer = ELayer.Widget;
		mOwner.Draw();
		Lux.Layer = layer;
	}

	public void SetChild(VModel child)
	{
		mChild = child;
		ChildAdded();
	}

	public override VModel? GetChildVM(int n) => n == 0 ? mChild : null;
}
