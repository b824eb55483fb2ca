namespace Flux
{
    public partial class Layout
    {
        /// <summary>The layout view of a part: its cutting technology placed in the corner of the nest region of the
        /// configuration's sheet, or as many copies as fit with fill</summary>
        public Layout(Part part, bool fill) : this(part.CutTech.Config)
        {
            Owner = part;
            Name = part.DisplayName;
            var nester = new Nester(this);
            do
            {   var p = nester.Place(part.CutTech, Nester.AnyAngle, EGrain.None);
                if (p == null)
                    break;
                Children.Add(p);
            }
            while (fill);
            if (Children.Count == 0)            // fits nowhere: shown at the corner all the same
            {   var b = ((IStepCollection)part.CutTech).NestOutline.OriginalOutline.ExactBound;
                Children.Add(new Placement(part.CutTech, new Point2(SheetMargin.Left - b.XMin, SheetMargin.Bottom - b.YMin), 0, false));
            }
            RecomputeCollisions();
            Modified = false;
        }

        /// <summary>Places the parts (tooled with the layout's configuration when they have no cutting technology)
        /// where they fit first; false if one did not fit</summary>
        public bool ComputePosAndAddParts(IEnumerable<Part> parts)
        {
            var techs = new List<IStepCollection>();
            foreach (var p in parts.Where(a => a.Dwg != null))
            {   if (p.CutTech == null)
                {   p.CutTech = new FlatTech(p.Dwg, Config);
                    p.CutTech.DoTooling(true);
                }
                techs.Add(p.CutTech);
            }
            return ComputePosAndAddParts(techs);
        }

        #region Machining bound
        /// <summary>Takes the part of the sheet the machine reaches (its table, from the sheet's origin) as the bound
        /// the contours must keep inside</summary>
        public void ResetSheetMachiningBounds()
        {
            var t = Config.Machine?.Table.Size ?? new Size2();
            mMachiningBound = new Bound2(0, 0, t.X > 0 ? Math.Min(t.X, SheetSize.X) : SheetSize.X, t.Y > 0 ? Math.Min(t.Y, SheetSize.Y) : SheetSize.Y);
        }
        Bound2 mMachiningBound = Bound2.Empty;

        /// <summary>Does the atom's contour reach out of the machining bound (see ResetSheetMachiningBounds)?</summary>
        public bool IsContourOutsideMachiningBound(CutAtom atom)
            => !mMachiningBound.IsEmpty && !mMachiningBound.InflatedL(1e-6).Contains(atom.Step.Bound);
        #endregion

        #region Spreading
        /// <summary>Spreads the parts over the length of the nest region: each placement's distance from the region's
        /// left edge grows by the same factor, so that the rightmost part ends at the right edge. Left as it was if
        /// that makes parts collide.</summary>
        public void SpreadOut()
        {
            if (Children.Count < 2)
                return;
            var region = new Bound2(SheetNestRegion);
            var bounds = Children.Select(a => a.GetNestBound()).ToList();
            double left = region.XMin, reach = bounds.Max(a => a.XMax);
            int last = bounds.FindIndex(a => a.XMax == reach);
            double span = bounds[last].XMin - left;     // the rightmost part's start moves to region.XMax - its width
            if (span <= 1e-6)
                return;
            double f = (region.XMax - bounds[last].Width - left) / span;
            if (f <= 1)
                return;
            var old = Children.Select(a => a.Pt).ToList();
            for (int i = 0; i < Children.Count; i++)
                Children[i].Pt += new Vector2((bounds[i].XMin - left) * (f - 1), 0);
            RecomputeCollisions();
            if (Children.Any(a => a.IsColliding) || Children.Any(a => !region.InflatedL(1e-6).Contains(a.GetNestBound())))
            {   for (int i = 0; i < Children.Count; i++)
                    Children[i].Pt = old[i];
                RecomputeCollisions();
            }
            SequenceDirty();
        }
        #endregion

        #region Remnant
        /// <summary>What is left of the sheet right of the parts (with the part gap kept from them): empty if no part
        /// is placed or the parts reach the sheet's end</summary>
        public IEnumerable<Pline> RemnantParts
        {
            get
            {   if (Children.Count == 0)
                    return [];
                double x = new Bound2(Children.Select(a => a.GetNestBound())).XMax + Config.SettingsNest.PartGap;
                if (x >= SheetSize.X - 1e-6)
                    return [];
                var cut = Pline.MakeRectangle(x, 0, SheetSize.X, SheetSize.Y);
                return IsRectangleSheet ? [cut] : PlineBoolean.DoOperation(PlineBoolean.EOp.Intersection, [cut, SheetContours[0]]);
            }
        }
        #endregion

        #region Repository
        /// <summary>Null when the layout was not last saved into the repository, else why it was not checked in
        /// (None: it was)</summary>
        public EWhyNot? _SavedToRepo { get; private set; }

        /// <summary>Checks a layout saved to a repository file back in, unless one of its parts has changes not
        /// saved</summary>
        void CheckinToRepo(string file)
        {
            if (!file.IsRepoFile())
            {   _SavedToRepo = null;
                return;
            }
            if (Children.Any(a => a.OriginalTech.Dwg?.Owner?.IsDirty == true))
                _SavedToRepo = EWhyNot.DirtyKids;
            else
            {   BHub.Repo.Checkin(file, this);
                _SavedToRepo = EWhyNot.None;
            }
        }
        #endregion

        #region Export
        /// <summary>The sheet's outline (layer "Sheet") and the placed parts' polylines moved to their places (on
        /// their layers), as a nested DXF shows them</summary>
        public IEnumerable<(Pline Pline, string Layer)> GetExportPlines()
        {
            yield return (SheetOutline, "Sheet");
            foreach (var pl in ExportPlines(this, Matrix2.Identity))
                yield return pl;
        }

        static IEnumerable<(Pline, string)> ExportPlines(FlatArranger fa, Matrix2 xfm)
        {
            foreach (var c in fa.Children)
                if (c.Tech is FlatArranger sub)
                    foreach (var pl in ExportPlines(sub, c.Xfm * xfm))
                        yield return pl;
                else
                    foreach (var e in c.Tech.Dwg.E2PlinesStd)
                        yield return (e.Pline.Xformed(c.Xfm * xfm), e.Layer?.Name ?? "0");
        }
        #endregion
    }
}
