/*
 * Shows tooltips for a trim issue: its length to one decimal and, for developers, its offset range
 * formatted with N2, so a range of 1.5 to 12 reads "1.50 : 12.00".
 */
using System;
using System.Collections.Generic;

namespace Flux
{
    sealed class TrimIssueGlob : Glob
    {
        public TrimIssueGlob(TrimIssue issue) : base(issue) {}
        public TrimIssue Issue => (TrimIssue)Obj;
        public TrimTech Tech => Issue.Trimcut.Tech;


        public override void GetTips(List<GElement> set)
        {
            set.Add(new GHeader("Issue"));
            set.Add(new GInfo("Length", Issue.Length.ToS(1)));
            set.Add(new GInfo("Range", $"{Issue.OffsetRange.Min:N2} : {Issue.OffsetRange.Max:N2}") { Developer = true });
        }
    }
}
