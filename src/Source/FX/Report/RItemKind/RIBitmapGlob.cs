/*
 * Adds a bitmap item's file picker, with the current filename as its tooltip, and a checkbox bound
 * to OnlyLink.
 */
using System.Collections.Generic;

namespace Flux;

public class RIBitmapGlob: Glob
{
	public RIBitmapGlob(RIBitmap bmp): base(bmp)
			=> mBmp = bmp;

	public override void GetUI(List<GElement> set)
	{
		set.Add(new GPickFile(EGTag.Filename, mBmp, nameof(mBmp.Filename), "Image files|*.*") {ToolTip=mBmp.Filename});
		set.Add(new GCheckBox(EGTag.StoreLink, mBmp, nameof(mBmp.OnlyLink)));
	}

	RIBitmap mBmp;
}
