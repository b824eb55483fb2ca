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
            foreach (var c in Layout.Children[e.Index].Singles)                 // added: after the add; removed: before
                if (Job.GetPart(c.PartID) is { } part)
                    part.Quantity.Nested += (e.Action == AListAction.Add ? Qty : -Qty) * c.PartCount;
        }
    }
}
