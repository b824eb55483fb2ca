/*
 * Builds a subreport's property panel; attaching marks it as its owner's EditingSubreport, and the
 * panel edits a column count from 1 to 8 and a page-break-before flag.
 */
using System.Collections.Generic;

namespace Flux
{
	internal class RISubreportGlob : Glob
	{
		RISubreport mSub;

		public RISubreportGlob(RISubreport ris) : base(ris)
		{
			mSub = ris;
		}

		protected override void OnAttach()
		{
			mSub.Owner.EditingSubreport = mSub;
		}

		public override void GetUI(List<GElement> set)
		{
			set.Add(new GTextBox(EGTag.Columns, mSub, nameof(RISubreport.Columns), 1, 8, 1));
			set.Add(new GCheckBox(EGTag.PageBreak, mSub, nameof(RISubreport.PageBreakBefore)));
		}
	}
}
