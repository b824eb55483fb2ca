using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Reflection;
using System.Windows;

namespace Flux
{
// a list of things to choose from

//----------------------------------------------------------------------

public class GChoiceItem
	{
	public string Text;
	public object Value;
	public bool Enabled;
	public object Tooltip;

	public GChoiceItem(object text, object value, bool enable = true, object Tooltip = null)
		{
		// Without text, the value itself is translated for display.
		Text = MiscExtensions.XL(text ?? value);
		Value = value;
		Enabled = enable;

		// textual tips need translating
		if(Tooltip != null && !(Tooltip is FrameworkElement || Tooltip is Delegate))
			Tooltip = MiscExtensions.XL(Tooltip);

		this.Tooltip = Tooltip;		// possibly an action to be called for dynamically creating the tooltip
		}

	public GChoiceItem(object value, bool enable, object tooltip = null) : this(value, value, enable, tooltip)
		{}

	/// <summary>
	/// The tooltip is the translated value, the same as the text.
	/// </summary>
	public GChoiceItem(object value ) : this(value, true, value.XL())
		{}

	public override string ToString()
		{
		return Text;
		}
	}



//----------------------------------------------------------------------

public class GChoices : GElement
	{
	string mChoicesField;
	public bool NoLabel;
	public bool WideCombo;
	public bool BoldLabel;
	public bool Searchable;		// the user may type to find a choice
	public bool BoldValue;		// the chosen value shows in bold

	// the passed field should be an enumerated type, the normal kind would be used to make a set
	// of combobox choices

	public GChoices(string name, EGTag tag, object target, string field, string choicesField) : base(name, tag, target, field)
		{
		mChoicesField = choicesField;
		}

	public GChoices(EGTag tag, object target, string field, string choicesField = null) : base(tag, target, field)
		{
		mChoicesField = choicesField;
		}

	// wide: the combo spans the panel under its label
	public GChoices(EGTag tag, object target, string field, string choicesField, bool wide) : this(tag, target, field, choicesField)
		{
		WideCombo = wide;
		}

	// ctor for gang

	public GChoices(GChoices[] gang) : base(gang)
		{
		// A gang takes its width from the first member.
		WideCombo = gang[0].WideCombo;
		}

	public IList Choices
		{
		get
			{
			// A gang always offers the first member's choices.
			if(Gang != null)
				return ((GChoices) Gang[0]).Choices;

			// Without a choices field, the list comes from the enum type of the current value.
			// Members whose names start with "_" are left out.
			if(mChoicesField == null)
				{
				List<GChoiceItem> strings = new List<GChoiceItem>();
				foreach(object e in Enum.GetValues(Value.GetType()))
					if(!e.ToString().StartsWith("_"))
						strings.Add( new GChoiceItem( e.XL(), e, true, (e as Enum)?.TT()));

				return strings;
				}

			// The result is null when the named field is not an IList.
			return BA.GetField(Target, mChoicesField) as IList;
			}
		}
	}



//----------------------------------------------------------------------

public class GTabs : GElement
	{
	string mChoicesField;
	public bool NoLabel;

	public GTabs(EGTag tag, object target, string field, string choicesField) : base(tag, target, field)
		{
		mChoicesField = choicesField;
		}

	public int Index
		{
		get
			{
			// Index only works with GChoiceItem lists. It throws for any other list, while the
			// setter ignores it.
			if(Choices is IList<GChoiceItem> choices)
				return choices.IndexOf( a => Equals(a.Value, Value));

			throw new NotSupportedException();
			}
		set
			{
			if(Choices is IList<GChoiceItem> choices)
				Value = choices[value].Value;
			}
		}

	public IList Choices
		{
		get
			{
			return BA.GetField(Target, mChoicesField) as IList;
			}
		}
	}
}
