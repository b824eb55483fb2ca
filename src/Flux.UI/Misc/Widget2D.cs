/*
 * Adds point tracking for 2D mouse input. Each event snaps the pointer, copies it into P0 to P2
 * according to the phase, and advances the phase on accepted clicks.
 */
using System.Drawing.Text;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using static System.Net.Mime.MediaTypeNames;

namespace Flux;
using Pt = Point2;
using static Flux.Theme;

internal abstract class Widget2D : Widget
{
	protected Pt	P0, P1, P2, PtRecent;
	protected bool	RejectClick;

	protected abstract Pt Snapped(Pt pt);
	protected abstract void OnMouse(int phase, bool click);

	protected Widget2D(EMode mode, int phases, int prompt, int input) : base(mode, phases, prompt, input) { }
	public override void OnMouse(EMouse em)
	{
		Pt pt = PtRecent = Snapped(GLMouse.Pos2D);
		// In keyboard mode only clicks move the points; moves leave them alone.
		if (em == EMouse.Down || !KeyboardMode)
		{
			switch (Phase)
			{
				case 0:
				{
					P0 = P1 = P2 = pt;
					break;
				}
				case 1:
				{
					P1 = P2 = pt;
					break;
				}
				case 2:
				{
					P2 = pt;
					break;
				}
			}
		}

		switch (em)
		{
			case EMouse.Move when !KeyboardMode:
			{
				OnMouse(Phase, false);
				Redraw();
				break;
			}
			case EMouse.Down:
			{
				bool proceed = true;
				if (KeyboardMode)
				{
					KeyboardMode = false;
					// A click leaves keyboard mode but counts only with Ctrl held.
					proceed = UI.CtrlPressed;
				}
				if (proceed)
				{
					RejectClick = false;
					OnMouse(Phase, true);
					Redraw();
					// Subclasses set RejectClick in OnMouse to keep the phase. Otherwise, with
					// CPhases 2, a click in phase 1 wraps to 0 and completes.
					if (!RejectClick)
					{
						Phase = (Phase + 1)%CPhases;
						if (Phase == 0 || CtrlClickFinish && UI.CtrlPressed)
						{
							RunCompleted();
							Phase = RestartPhase;
						}
					}
					FocusOnPanel(false);
					// A synthetic move refreshes the preview for the new phase.
					OnMouse(EMouse.Move);
				}

				break;
			}
		}
	}
}
