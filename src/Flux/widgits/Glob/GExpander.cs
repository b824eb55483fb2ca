using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flux
{
// GExpander and related ------------------------------------------------------------

//----------------------------------------------------------------------

// expander, set 1st to true or leave it to the system to keep or remove 
// does not adjust the target (or it would be constantly undoing itself.)

public class GExpander : GElement
	{
	// expander
	public bool ButtonLook;
	public Action Action;
	public string Key;			// "persistent" key
	public bool Transient;		// reset every time dialog is opened

	public GExpander(EGTag tag, Action onExpand = null) : base(tag)
		{
		Action = onExpand;
		}

	public GExpander(EGTag tag, string key, Action onExpand = null) : base(tag)
		{
		Action = onExpand;
		Key = key;
		}

	/// <summary>
	/// A gang copies neither Action nor Key from its members.
	/// </summary>
	public GExpander(GExpander[] gang) : base(gang)
		{
		}

	public bool IsExpanded
		{
		get { return mExpanded; }
		set
			{
			// Action runs only on a change to expanded. It does not run on collapse or when the
			// same value is set again.
			if(mExpanded != value)
				{
				mExpanded = value;
				if(mExpanded)
					Action?.Invoke();
				}
			}
		}

	bool mExpanded;
	}



//----------------------------------------------------------------------

// should be paired with a similar guy with children
// completely optional

// the tag name has "_" in front, so you need to explicitly ask for it
public class GEndExpander : GElement
	{
	public bool Transient;		// reset every time dialog is opened
	readonly Action mAction;
	public readonly GExpander Start;

	public GEndExpander(EGTag tag) : base(tag)
		{}

	public GEndExpander(EGTag tag, Action act, GExpander start) : base(tag)
		{
		mAction = act;
		Start = start;
		}

	public GEndExpander(GEndExpander[] gang) : base(gang)
		{}

	public bool HasAction { get { return mAction != null; } }

	/// <summary>
	/// With an action set, the undo mark uses Start's tag, so Start must be given too.
	/// </summary>
	public void Action()
		{
		if(mAction != null)
			{
			mAction();
			Undo.Mark(Start.Tag.XL());
			}
		}

	public void Execute()
		{
		// Execute acts as a click on the button whose Tag is this element. Nothing happens if
		// there is none.
		Button butt = GlobHost.It.FindLogicalChild<Button>(a => a.Tag == this);
		butt?.RaiseEvent(new System.Windows.RoutedEventArgs(Button.ClickEvent));
		}
		
	}

}
