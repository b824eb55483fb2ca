/*
 * Exposes a code item's column count, limited to 1 through 4, and its line numbering. The wrapper
 * properties write to the item and call Hub.Modified.
 */
using System.Collections.Generic;

namespace Flux;

public class RICodeGlob: Glob
{
	public RICodeGlob(RICode code): base(code)
			=> mCode = code;

	public override void GetUI(List<GElement> set)
	{
		set.Add(new GTextBox(EGTag.Columns, this, nameof(Columns), 1,4,1));
		set.Add(new GCheckBox(EGTag.LineNumbers, this, nameof(LineNumbers)));
	}

	private int Columns { get=>mCode.Columns; set {mCode.Columns=value; Hub.Modified(mCode);}}
	private bool LineNumbers { get=>mCode.LineNumbers; set {mCode.LineNumbers=value; Hub.Modified(mCode);}}

	RICode mCode;
}
