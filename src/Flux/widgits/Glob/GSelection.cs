using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Flux
{
// GSelection and related ------------------------------------------------------------

public class GSelection : GElement
	{
	public GSelection(EGTag tag, Action act) : base(tag)
		{
		Action = act;
		Rank = 201;
		// Only ToggleSelection elements may gang.
		NoGang = tag != EGTag.ToggleSelection;
		}

	public GSelection(IEnumerable<GSelection> gang) : base(gang)
		{
		Action = GangClick;
		// The gang reapplies rank 201 over the rank copied from its first member.
		Rank = 201;
		}

	public Action Action { get; private set; }

	// this is for the select/deselect buttons to be able to act on all corresponding, selected setups
	void GangClick()
		{
		foreach(var setup in Gang.OfType<GSelection>())
			{
			setup.Action();

			if(Tag == EGTag.ToggleSelection)	// toggling acts on the first setup only
				break;
			}
		}
	}



// GButton and related ------------------------------------------------------------

public class GButton : GElement
	{
	readonly Action mAction;
	public bool RightHalf;
	public bool NoUndo;
	public bool SelectAfter = true;		// the panel is rebuilt after the action if the selection stayed

	public GButton(EGTag tag, Action act) : base(tag)
		{
		mAction = act;
		}

	public GButton(string name, EGTag tag, Action act) : base(name, tag)
		{
		mAction = act;
		}

	public GButton(string name, Action act) : this(name, EGTag.None, act)
		{
		}

	public GButton(IEnumerable<GButton> gang) : base(gang)
		{
		mAction = GangClick;
		}

	public bool KeyWatch(Key key)
		{
		// Only a Delete-tagged button answers the Delete key. Returning true reports the key as
		// handled.
		if(Tag == EGTag.Delete && key == Key.Delete)
			{
			Action();
			return true;
			}
		return false;
		}

	void GangClick()
		{
		// Every member runs inside one outer undo frame. Each member also opens its own frame in
		// Action.
		using(new Undo.Frame(Tag.XL()))
			{
			foreach(var p in Gang.OfType<GButton>())
				p.Action();
			}	
		}

	public void Action()
		{
		// The panel is refreshed only if the same Glob is still current after the action.
		var current = Glob.Current;
		using(new Undo.Frame(Tag.XL()))
			{
			mAction();
			}
		if(SelectAfter && current != null && Glob.Current == current)
			BA.UIPostOnce(Glob.Refresh);
		}
	}



// GCheckBox and related ------------------------------------------------------------

public class GCheckBox : GElement
	{
	Action mAfter;
	bool mValue;
	Action<bool> mSetter;
	public bool LabelInFront;


	// edit the specified boolean field in the target object

	public GCheckBox(EGTag tag, object target, string field) : base(tag, target, field)
		{}

	// edit the specified boolean field in the target object, and execute the action afterwards

	public GCheckBox(EGTag tag, object target, string field, System.Action after) : base(tag, target, field)
		{
		if(after != null)
			mAfter = after;
		}

	// edit the specified boolean field in the target object

	public GCheckBox(string name, EGTag tag, object target, string field) : base(name, tag, target, field)
		{}

	// stuffs the boolean into and arbitrary argument via setter

	public GCheckBox(string name, bool value, Action<bool> setter) : base(name, EGTag.None)
		{
		mValue = value;
		mSetter = setter;
		}

	public override object Value
		{
		get
			{
			// Setter mode keeps its own bool and bypasses reflection, change checks and undo.
			if(mSetter != null)
				return mValue;

			return base.Value;
			}
		set
			{
			if(mSetter != null)
				mSetter(mValue = (bool) value);
			else
				base.Value = value;

			// After runs on every set, even when the base ignored an unchanged value.
			mAfter?.Invoke();
			}
		}

	// actually called when creating the gang

	public GCheckBox(GCheckBox[] gang) : base(gang) {}
	}

}
