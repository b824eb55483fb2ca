namespace Flux
{
    public partial class NestPattern
    {
        /// <summary>Keeps the job's nested counts current while placements are added to or taken off the layout
        /// (each counts Qty times); recount: count all patterns of the job now</summary>
        public void TrackLayout(bool recount)
        {
            UnTrackLayout();
            Layout.Children.Changed += OnLayoutChanged;
            if (recount)
                Job.CountNested();
        }

        /// <summary>Stops following the layout (while placements are changed in bulk)</summary>
        public void UnTrackLayout() => Layout.Children.Changed -= OnLayoutChanged;

        void OnLayoutChanged(object sender, AListEventArgs e)
        {
            if (e.Index < 0 || e.Index >= Layout.Children.Count)
                return;
            var part = Job.GetPart(Layout.Children[e.Index].PartID);            // added: after the add; removed: before
            if (part != null)
                part.Quantity.Nested += (e.Action == AListAction.Add ? Qty : -Qty) * Layout.Children[e.Index].PartCount;
        }
    }
}
