namespace Flux
{
    /// <summary>Shows a flat arranger: a PlacementVM for each placement (picked by its outline)</summary>
    public class FlatArrangerVM : VModel
    {
        public FlatArrangerVM(FlatArranger fa) : base(fa) => Fa = fa;

        public FlatArranger Fa { get; }

        /// <summary>The views of the placements, in the arranger's order (made again when the placements change)</summary>
        public IReadOnlyList<PlacementVM> PcmtVMs
        {
            get
            {   if (mPcmtVMs.Count != Fa.Children.Count || mPcmtVMs.Where((a, i) => a.Pcmt != Fa.Children[i]).Any())
                {   var old = mPcmtVMs.ToDictionary(a => a.Pcmt);
                    foreach (var vm in mPcmtVMs.Where(a => !Fa.Children.Contains(a.Pcmt)))
                        vm.Removed(this);
                    mPcmtVMs = Fa.Children.Select(a => old.TryGetValue(a, out var vm) ? vm : new PlacementVM(a, this)).ToList();
                    ChildAdded();
                }
                return mPcmtVMs;
            }
        }
        List<PlacementVM> mPcmtVMs = [];

        public override VModel GetChildVM(int n) => n < PcmtVMs.Count ? PcmtVMs[n] : null;

        /// <summary>The placement whose outline holds the point (the last drawn first), or null</summary>
        public VModel Pick(Point2 pt) => PcmtVMs.LastOrDefault(a => a.Pcmt.PartOutlines.Any(p => p.QContains(pt)));

        /// <summary>Draws the steps' tool paths too</summary>
        public bool DrawTooling { get; set; }
        /// <summary>Writes each placement's number at its middle</summary>
        public bool DrawIDs { get; set; }
    }

    /// <summary>Shows a placement: its outlines (red when colliding, yellow when selected), with its tool paths and
    /// number when its arranger's view asks for them</summary>
    public class PlacementVM : VModel
    {
        public PlacementVM(FlatArranger.Placement pcmt, FlatArrangerVM owner) : base(pcmt)
        {
            Pcmt = pcmt;
            mOwner = owner;
        }

        public FlatArranger.Placement Pcmt { get; }

        public override void Draw()
        {
            Lux.Layer = ELayer.Model;
            Lux.Color = Pcmt.IsColliding ? Color32.Red : Pcmt.IsSelected ? Color32.Yellow : Pcmt.GrainMismatch ? Color32.Magenta : Color32.Blue;
            foreach (var pl in Pcmt.PartOutlines)
                Lux.DrawPline(pl);
            if (mOwner.DrawTooling)
            {   Lux.Color = Color32.Gray(120);
                foreach (var s in Pcmt.Tech.AllSteps)
                    foreach (var tp in s.Toolpaths)
                        Lux.DrawPline(tp.Xformed(Pcmt.Xfm));
            }
            if (mOwner.DrawIDs)
                Lux.DrawBillboardText(Pcmt.ID.ToString(), Pcmt.GetNestBound().Midpoint, 12);
        }

        readonly FlatArrangerVM mOwner;
    }
}
