/*
 * Serves as the base of panel elements that read and write a member of a Target object through a
 * Path using BA.GetField and BA.SetField. A gang element instead wraps several elements, reads
 * from its first one and writes to every one. A single element's write is skipped when the value
 * is equal, or for doubles equal at the displayed precision; otherwise it stores the value,
 * notifies Hub when the target type asks for it, queues a panel refresh if Reborder is set, and
 * marks an undo step. Varying reports whether gang members disagree, and ToolTip keeps integer ids
 * that are translated when read.
 */
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace Flux
{
// GElement, the base of all elements ------------------------------------------------------------

public class GElement
	{
	public Glob Owner;
	public bool Developer;
	public bool Disabled;
	public int Rank;
	public int Cardinal;
	public bool NoGang;
	public bool GangIfSame;
	public bool Reborder;		// the panel is rebuilt after the user changes the value
	public string Name;
	public readonly EGTag Tag;
	public readonly object Target;
	public readonly string Path;
	object mToolTip;
	readonly bool UseHubModify;
	protected readonly GElement[] Gang;

	protected GElement(EGTag tag)
		{
		Name = tag.XL();
		Tag = tag;
		// A zero tag can never be ganged.
		if(tag == 0)
			NoGang = true;

		// Tags whose enum member carries NoGangAttribute also opt out of ganging.
		MemberInfo member = typeof(EGTag).GetMember(tag.ToString()).FirstOrDefault();
		if(member?.GetCustomAttribute<NoGangAttribute>() != null)
			NoGang = true;
		}

	protected GElement(string name, EGTag tag = EGTag.None) : this(tag)
		{
		Name = name;
		Tag = tag;
		}

	protected GElement(EGTag tag, object target, string path) : this(tag.XL(), tag, target, path)
		{
		}

	protected GElement(string name, EGTag tag, object target, string path) : this(tag)
		{
		Name = name;
		Tag = tag;
		Target = target;
		Path = path;
		// Only targets whose type has HubModifyAttribute get Hub.Modified after each write.
		if(Target.GetType().HasAttribute<HubModifyAttribute>())
			UseHubModify = true;
		}

	// ctor for gang

	protected GElement(IEnumerable<GElement> gang)
		{
		// A gang takes its name, tag, rank and tooltip from its first member.
		Gang = gang.ToArray();
		Name = Gang[0].Name;
		Tag = Gang[0].Tag;
		Rank = Gang[0].Rank;
		ToolTip = Gang[0].ToolTip;
		}

	public GElement Disable(int reason)
		{
		Disabled = true;
		ToolTip = reason;
		return this;
		}

	public virtual object Value
		{
		get
			{
			if(Gang != null)
				return Gang[0].Value;

			return BA.GetField(Target, Path);
			}
		set
			{
			string undo = 4887.XL(Tag.XL());
			if(Gang != null)
				{
				using(new Undo.Frame(undo))
					{
					Glob.UpdatingGang = true;
					// Each member runs its own setter inside this one undo frame with
					// Glob.UpdatingGang set.
					Gang.ForEach( a => a.Value = value);
					Glob.UpdatingGang = false;
					}
				return;
				}

			if(Equals(Value, value))
				return;

			// doubles only count as changed when they differ at the displayed precision
			if(Value is double old && value is double nu)
				{
				int decimals = 6;
				if(this is GTextBox box)
					decimals = box.Decimals;
				// For a GTextBox with 2 decimals, 1.004 and 1.001 both round to 1.00, so nothing
				// is written and no undo step is marked.
				if(old.Round(decimals).EQ(nu.Round(decimals)))
					return;
				}

			if(!BA.SetField(Target, Path, value) && BA.Testing)
				Except.CodingError(39, Target?.GetType().Name + "." + Path, value);

			if(UseHubModify)
				Hub.Modified(Target);

			if(Reborder)
				BA.UIPostOnce(Glob.Refresh);

			// Tabs and sliders change the value without marking an undo step.
			if(!(this is GTabs) && !(this is GSlider))
				Undo.Mark(undo);
			}
		}

	public override string ToString()
		{
		return $"{GetType().Name} ~ {Tag}";
		}

	// true if the members of the gang don't all hold the same value

	public bool Varying
		{
		get
			{
			if(Gang == null)
				return false;

			object first = Gang[0].Value;
			if(first is double)
				{
				// Doubles and floats are compared with EQ rather than Equals, so tiny rounding
				// differences don't count as varying.
				double[] ds = Gang.Select( a => (double) a.Value).ToArray();
				return ds.Any( a => !a.EQ(ds[0]));
				}

			if(first is float)
				{
				float[] fs = Gang.Select( a => (float) a.Value).ToArray();
				return fs.Any( a => !a.EQ(fs[0]));
				}

			return Gang.Any( g => !Equals(first, g.Value));
			}
		}

	public object ToolTip
		{
		get
			{
			// Integer ids are translated each time the tooltip is read.
			if(mToolTip is int id)
				return id.XL();

			return mToolTip;
			}
		set
			{
			// A zero id is ignored, so Disable(0) leaves any existing tooltip in place.
			if(!(value is int id) || id != 0)
				mToolTip = value;
			}
		}

	public static readonly GElement Nil = new GElement("", EGTag.None);
	}

}
