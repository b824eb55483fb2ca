using System;
using System.Linq;
using System.Collections.Generic;

namespace Flux
{
// GHeader and related ------------------------------------------------------------

//----------------------------------------------------------------------

// usually created in a spec function, never by the caller directly

public class GHeader : GElement
	{
	public GHeader(EGTag tag) : base(tag)
		{
		// Headers get rank -100. Elements otherwise start at 0, and GSelection at 201.
		Rank = -100;
		}

	public GHeader(string text) : base(text, EGTag.None)
		{
		Rank = -100;
		}

	public GHeader(int id) : this(id.XL())
		{
		}
	}



//----------------------------------------------------------------------

// info

public class GInfo : GElement
	{
	object mValue;
	public bool Highlight { get; set; }		// custom appearance thing applied from the derived-object's specification function

	// text with the value appended after a colon

	public GInfo(int keyval) : base(EGTag.None)
		{
		// A translated "Width: 12" gives the name "Width" and the value " 12", keeping the leading
		// space.
		string text = keyval.XL();
		int k = text.IndexOf(':');
		if(k != -1)
			{
			Name = text.Substring(0, k);
			mValue = text.Substring(k+1, text.Length-(k+1));
			}
		else
			Name = text;
		}

	// multiple

	static public void Multiple(List<GElement> set, params object[] objs)
		{
		try
			{
			// Entries come in key/value pairs. With an odd count, the last key has no value. The
			// exception is swallowed, and the pairs already added stay.
			for(int i = 0; i < objs.Length; i+=2)
				{
				if(objs[i] is EGTag)
					{
					var tag = (EGTag) objs[i];
					set.Add( new GInfo( tag, objs[i+1]));
					}
				else
					{
					// Keys that are not tags become names through ToString.
					set.Add( new GInfo( objs[i].ToString(), objs[i+1]));
					}
				}
			}
		catch
			{}
		}

	// tag and insert it

	public GInfo(EGTag tag, object value) : base(tag)
		{
		mValue = value;
		}

	// usual way to specificy

	public GInfo(string name, EGTag tag, object value) : base(name, tag)
		{
		mValue = value;
		Name = name;
		}

	// untagged version

	public GInfo(string name, object value) : base(name, EGTag.None)
		{
		mValue = value;
		}

	public override object Value
		{
		get { return mValue; }
		// Info is read-only, and writes are ignored.
		set { }
		}
	}



//----------------------------------------------------------------------

public class GHyperlink : GElement
	{
	public readonly object Destination;
	public readonly System.Action Action;

	// target can be a filename, or any kind of object adminstered by Hub
	public GHyperlink(EGTag tag, object destination) : base(tag)
		{
		Destination = destination;
		}

	public GHyperlink(EGTag tag, System.Action action) : base(tag)
		{
		Action = action;
		}
	}



//----------------------------------------------------------------------

// comment - useful for displaying a message that will not longer experience updates

public class GInfos : GElement
	{
	public readonly object[] Pairs;

	public GInfos(Glob a, params object[] kvps) : base("", EGTag.None)
		{
		Pairs = kvps;
		}

	/// <summary>
	/// The first entry must be an EGTag, and it also becomes the element's tag.
	/// </summary>
	public GInfos(params object[] kvps) : base( (EGTag) kvps[0])
		{
		Pairs = kvps;
		}
	}



//----------------------------------------------------------------------

// prompt, which is kind of a distinct GTextBox with CueBanner

public class GPrompt : GElement
	{
	string mMessage;

	public GPrompt(EGTag tag, string message) : base(tag)
		{
		mMessage = message;
		}

	public override object Value 
		{ 
		get { return mMessage; }
		// The prompt text cannot be changed through Value.
		set { }
		}
	}

}
