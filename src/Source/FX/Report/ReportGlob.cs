/*
 * Builds the panel for a whole report: page layout, the default visual, font and header-font
 * values under Settings.RItemDefault, and a link down to the first item. While attached, it
 * watches the report and passes any change on as a change to every item. Orientation is kept in a
 * separate flag seeded from the page size.
 */
using System;
using System.Collections.Generic;

namespace Flux;

class ReportGlob: Glob, IModifySink
{
	public ReportGlob(Report rep): base(rep)
	{
		mRep = rep;
		var s = mRep.Settings.PageSize;
		// A page counts as landscape only when it is wider than tall, so a square page starts as
		// portrait.
		mLandscape = s.X > s.Y;
	}

	public override void GetUI(List<GElement> set)
	{
		set.AddM(new GTextBox(EGTag.PageSize, mRep, "Settings.PageSize")
				,new GTextBox(EGTag.RepMargin, mRep, "Settings.RepMargin")
				,new GCheckBox(EGTag.Landscape, this, "Landscape")
				,new GTextBox(EGTag.RepGutter, mRep, "Settings.RepGutter", 0,24, 1)
			);
		set.AddM(
				new GExpander(EGTag.Visual)
				,new GPickColor(EGTag.RIBgrdColor, mRep, "Settings.RItemDefault.BgrdColor")
				,new GPickColor(EGTag.RIStrokeColor, mRep, "Settings.RItemDefault.StrokeColor")
				,new GPickColor(EGTag.RIFillColor, mRep, "Settings.RItemDefault.FillColor")
				,new GPickColor(EGTag.RITextColor, mRep, "Settings.RItemDefault.TextColor")
				,new GTextBox(EGTag.RIStrokeWidth, mRep, "Settings.RItemDefault.StrokeWidth", 0,6, 0.1)
				,new GTextBox(EGTag.DPI, mRep, "Settings.RItemDefault.DPI", 72,576, 1)
				,new GCheckBox(EGTag.No3DPDF, mRep, "Settings.RItemDefault.No3DPDF")
				,new GEndExpander(EGTag.Visual)
			);
		set.AddM(
				new GExpander(EGTag.Font)
				,new GTextBox(EGTag.FontSize, mRep, "Settings.RItemDefault.FontSize", 1,72, 0.5)
				,new GPickFont(EGTag.FontFamily, mRep, "Settings.RItemDefault.FontFamily")
				,new GCheckBox(EGTag.Bold, mRep, "Settings.RItemDefault.Bold")
				,new GCheckBox(EGTag.Italic, mRep, "Settings.RItemDefault.Italic")
				,new GEndExpander(EGTag.Font)
			);
		set.AddM(
				new GExpander(EGTag.HeaderFont)
				,new GPickColor(EGTag.HeaderTextColor, mRep, "Settings.RItemDefault.HeaderTextColor")
				,new GTextBox(EGTag.HeaderFontSize, mRep, "Settings.RItemDefault.HeaderFontSize", 1,72, 0.5)
				,new GPickFont(EGTag.HeaderFontFamily, mRep, "Settings.RItemDefault.HeaderFontFamily")
				,new GCheckBox(EGTag.HeaderBold, mRep, "Settings.RItemDefault.HeaderBold")
				,new GCheckBox(EGTag.HeaderItalic, mRep, "Settings.RItemDefault.HeaderItalic")
				,new GEndExpander(EGTag.HeaderFont)
			);
		// The link is offered only when items exist, which EditRItems relies on to read index 0.
		if (mRep.Items.Count > 0)
			set.Add(new GNavigate(GNavigate.EDir.Down, EGTag.EditRItems, EditRItems));
	}

	protected override void OnAttach()
		=> Hub.Watch(this, mRep);
	protected override void OnDetach()
		=> Hub.Unwatch(this, null);
	void IModifySink.Modified(object obj)
	{
		if (obj == mRep)
			mRep.Items.ForEach(Hub.Modified);
	}

	/// <summary>
	/// Returns at once if the value is unchanged. Otherwise it rebuilds the page size from its
	/// width and height, swapping them when the old state was portrait, then stores the flag and
	/// refreshes the panel.
	/// </summary>
	private bool Landscape { get=>mLandscape;
		set
		{
            if (mLandscape == value)
                return;

			var (w, h) = mRep.Settings.PageSize;
			BA.Sort(ref w, ref h);
            if (!mLandscape) BA.Swap(ref w, ref h);
			mRep.Settings.PageSize = new Size2(w, h);

            mLandscape = value;
            Refresh();
		}
	}
	private void EditRItems()
		=> BHub.Selection = mRep.Items[0];

	bool mLandscape;
	Report mRep;
}
