/*
 * Edits a label's text, page break flag and translations. Typing new text also overwrites the
 * current language's entry when a translation dictionary exists. Translate lets the dialog fill a
 * dictionary and stores null instead of an empty one.
 */
using System.Collections.Generic;

namespace Flux;

public class RILabelGlob: Glob
{
	public RILabelGlob(RILabel label): base(label)
			=> mLabel = label;

	public override void GetUI(List<GElement> set)
	{
		set.Add(new GTextBox(EGTag.RIText, this, nameof(Text1)){NoGang = true});
		set.Add(new GCheckBox(EGTag.PageBreak, mLabel, nameof(mLabel.PageBreakBefore)));
		set.Add(new GButton(EGTag.RITranslate, Translate));
	}

	private string Text1 { get=>mLabel.Text; set {mLabel.Text=value; if (mLabel.TextXL!=null) mLabel.TextXL[FX.Env.Language]=value; 
			Hub.Modified(mLabel);}}

	private void Translate()
	{
		var dict = mLabel.TextXL ?? new Dictionary<ELanguage,string>();
		TranslateDlg.Run(mLabel.Text, dict);
		if (dict.Count==0)
			dict = null;
		mLabel.TextXL = dict;
		Hub.Modified(mLabel);
	}

	RILabel mLabel;
}
