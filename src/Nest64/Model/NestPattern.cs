namespace Flux
{
    /// <summary>A nested layout of a job's sheet and how many sheets are cut with it</summary>
    public partial class NestPattern
    {
        /// <summary>A placement of a job part on the layout</summary>
        public record Element(NestPart Part, FlatArranger.Placement Pcmt);

        public NestPattern(NestJob job, NestSheet sheet, Layout lay = null)
        {
            Job = job;
            Sheet = sheet;
            UID = ++sLastUID;
            Layout = lay ?? sheet.MakeLayout(job.Config);
            Layout.Pattern = this;
            TrackLayout(false);
        }
        static int sLastUID;

        public NestJob Job { get; }
        public NestSheet Sheet { get; }
        public int UID { get; }
        public Layout Layout { get; private set; }
        /// <summary>Number of sheets cut with the layout (the job's nested counts follow)</summary>
        public int Qty { get => mQty; set { mQty = value; if (Job.Patterns.Contains(this)) Job.CountNested(); } }
        int mQty = 1;
        public int Group { get; set; }

        public IEnumerable<Element> Elements => Layout.Children.SelectMany(a => a.Singles).Select(a => new Element(Job.GetPart(a.PartID), a)).Where(a => a.Part != null);
        public int PartsOnSheet => Layout.PartCount;

        /// <summary>Share of the nest region not covered by parts</summary>
        public double Waste
        {
            get
            {   var area = Layout.SheetNestRegion.Sum(a => a.Area);
                var used = Layout.Children.Sum(c => c.Tech.NestOutline.OriginalOutline.Plines.Sum(p => p.Area));
                return area <= 0 ? 1 : Math.Clamp(1 - used / area, 0, 1);
            }
        }

        /// <summary>Share of the sheet's length (X) taken by the parts</summary>
        public double LengthUtilization
        {
            get
            {   var cb = Layout.ContentBoundExact;
                return cb.IsEmpty || Layout.SheetSize.X <= 0 ? 0 : Math.Clamp(cb.XMax / Layout.SheetSize.X, 0, 1);
            }
        }

        /// <summary>A line drawing of the sheet's outline and the parts on it</summary>
        public Figure Thumbnail => Figure.FromPlines(Layout.Children.SelectMany(a => a.PartOutlines).Prepend(Layout.SheetOutline), new Bound2(Layout.SheetSize));

        /// <summary>Takes the parts off the layout</summary>
        public void RemoveParts(IEnumerable<NestPart> parts)
        {
            var ids = parts.Select(a => a.UID).ToHashSet();
            Layout.Children.RemoveIf(a => ids.Contains(a.PartID));
        }

        /// <summary>Drops the layout's cached state (sequence, collisions) after the pattern moved in the list</summary>
        public void ForgetLayout()
        {
            Layout.SequenceDirty();
            Layout.AgentState = null;
        }
    }
}
