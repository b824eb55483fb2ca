/*
 * Shows a report page in an editor canvas, with a white paper sheet, a margin outline, one view
 * model per report item, and temporary snap guide lines. The view keeps a window rectangle in page
 * units and derives Scale and RenderTransform from it, so panning with the middle button and
 * zooming with the wheel only change that window. While an item is dragged or resized,
 * GetMoveSnaps and GetResizeSnaps pull its bound onto nearby page margins, other item edges, or a
 * gutter's distance from them, and draw the guides. Report item and setting changes arrive through
 * handlers attached in OnLoaded and detached in OnUnloaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System;

namespace Flux
{
    using Internal;

    class ReportView: Canvas
    {
        /// <summary>
        /// Semi-transparent blue brush, frozen in the constructor so it can be shared and not
        /// change.
        /// </summary>
        internal readonly Brush SelBrush = new SolidColorBrush(Color.FromArgb(0x20, 0x00, 0x00, 0xFF));
        internal readonly Brush HandleBrush     = new SolidColorBrush(Color.FromArgb(0x80, 0x00, 0x00, 0xFF));
        
        /// <summary>
        /// Page-to-screen zoom factor set by UpdateXfm; snap tolerances divide 8 by it so they stay
        /// about 8 screen pixels at any zoom.
        /// </summary>
        internal double Scale;

        /// <summary>
        /// One view model per report item, in item order; rebuilt on load, cleared and detached on
        /// unload.
        /// </summary>
        List<RItemVM> mData = new List<RItemVM>();
        /// <summary>
        /// Guide lines currently drawn; EraseSnaps removes exactly these from Children.
        /// </summary>
        List<Line> mSnaps = new List<Line>();
        RItemVM mSizing;
        Point mPtPan;
        bool mPanning;
        Report mReport;
        FrameworkElement mFrame;
        Rectangle mPaper;
        Rectangle mMargin;
        /// <summary>
        /// Visible area in page units, 12 units larger than the paper on each side by default;
        /// UpdateXfm fits it into mFrame.
        /// </summary>
        Bound2 mWindow;

        public ReportView(Report rep, FrameworkElement owner)
        {
            SelBrush.Freeze();
            mFrame = owner;
            mReport = rep;
            Loaded  += (s, e) => OnLoaded();
            Unloaded += (s, e) => OnUnloaded();
            
            var settings = mReport.Settings;

            //  Create the paper.
            mPaper = new Rectangle 
            { 
                Width = settings.PageSize.X,
                Height = settings.PageSize.Y, 
                Fill = Brushes.White, 
                Effect = new DropShadowEffect { Opacity = 0.4 }
            };
            // Starts with the paper plus a 12-unit border, the same window ZoomExtents restores.
            mWindow = new Bound2(-12, -12, mPaper.Width+12, mPaper.Height+12);
            // Marks left-button releases on the paper as handled so they stop here and do not
            // bubble past the paper.
            mPaper.MouseUp += (s, e) => 
            {
                if (e.ChangedButton == MouseButton.Left)
                    e.Handled = true;
            };
            mPaper.MouseDown += (s, e) => 
            {
                // A left press on an empty report selects the report itself; otherwise an
                // RItemSelector is created for this view.
                if (e.ChangedButton == MouseButton.Left)
                {
                    if (mData.Count == 0)
                        BHub.Selection = mReport;
                    else
                        new RItemSelector(this);
                            
                    e.Handled = true;
                }
            };

            Children.Add(mPaper);
            Children.Add(mMargin = new Rectangle 
                { StrokeThickness = 0.5, Stroke = Color32.Gray(216).ToBrush() });
            mData.AddRange(mReport.Items.Select(item => new RItemVM(this, item)).ToList());
            // Positions the margin outline from the current settings, since no change notification
            // fires for the initial values.
            ReportChanged(mReport, EProp.ReportSettings);
        }
        
        internal Report Report => mReport;

        internal RItemVM Sizing
        {
            get => mSizing;
            // Does nothing for the current value; otherwise handles move from the old item to the
            // new one, so at most one item shows them.
            set
            {
                if (mSizing == value)
                    return;
                    
                if (mSizing != null)
                    mSizing.RemoveSizingHandles();

                if ((mSizing = value) != null)
                    mSizing.AddSizingHandles();
            }
        }

        internal List<RItemVM> Data => mData;

        internal void DeselectAll()
        {
            BHub.ClearSelection();
            // Assigns the field directly, so RemoveSizingHandles is not called on the previous
            // item.
            mSizing = null;
        }

        internal void EraseSnaps()
        {
            foreach (var x in mSnaps)
                Children.Remove(x);
            mSnaps.Clear();
        }

        /// <summary>
        /// Returns b moved so that one X edge and one Y edge snap to the nearest target within
        /// tolerance; holding Ctrl skips snapping but still erases old guides. tX/tY hold the guide
        /// at the matched target, sX/sY the new XMin/YMin, and sgX/sgY a second guide at b's edge
        /// when a gutter gap was matched. Every closer non-gutter match clears the gutter guide.
        /// </summary>
        internal Bound2 GetMoveSnaps(Bound2 b)
        {
            EraseSnaps();
            if (UI.CtrlPressed)
                return b;

            var drag = mReport.Settings.RepGutter;
            // eX and eY shrink with each accepted match, so later targets must be strictly closer
            // to win. Example: Scale 2 gives 4; b.XMin 10.5 against a left margin of 12 gives
            // error 1.5, so sX becomes 12 and eX becomes 1.5.
            var eX = 8 / Scale;
            var eY = 8 / Scale;
            var tX = Double.NaN;
            var tY = Double.NaN;
            var sgX = Double.NaN;
            var sgY = Double.NaN;
            var sX = Double.NaN;
            var sY = Double.NaN;
            
            var ms = mReport.Settings.PageSize;
            var mg = mReport.Settings.RepMargin;
            var mgX1 = mg.Left;
            var mgX2 = ms.X - mg.Right;
            var mgY1 = mg.Top;
            var mgY2 = ms.Y - mg.Bottom;

            if (CheckSnap(b.XMin-mgX1, ref eX))
            {
                tX = sX = mgX1;
                sgX = Double.NaN;
            }
            if (CheckSnap(b.XMax-mgX2, ref eX))
            {
                // Snapping the right edge places XMin at target minus width, so XMax lands on the
                // target.
                sX = (tX = mgX2) - b.Width;
                sgX = Double.NaN;
            }
            if (CheckSnap(b.YMin-mgY1, ref eY))
            {
                tY = sY = mgY1;
                sgY = Double.NaN;
            }
            if (CheckSnap(b.YMax-mgY2, ref eY))
            {
                sY = (tY = mgY2) - b.Height;
                sgY = Double.NaN;
            }

            foreach(var i in mData)
            {
                if (i.Item.IsSelected)
                    continue;

                // Items that are selected, or whose envelope is selected, are moving too and
                // cannot serve as targets.
                if (i.Item.Envelope != null && i.Item.Envelope.IsSelected)
                    continue;

                //  Remove labels with no fill and border.
                if (i.Item is RILabel)
                {
                    // Labels count as targets only if they have a stroke wider than 1e-3 or a
                    // fill.
                    var s = i.Item.Settings;
                    var x = s.StrokeColor != Color32.Nil && s.StrokeWidth > 1e-3;
                    if (s.FillColor != Color32.Nil)
                        x = true;
                    if (!x)
                        continue;
                }

                var iB = i.Item.Bound;
                if (CheckSnap(b.XMin-iB.XMin, ref eX))
                {
                    tX = sX = iB.XMin;
                    sgX = Double.NaN;
                }
                if (CheckSnap(b.XMax-iB.XMax, ref eX))
                {
                    sX = (tX = iB.XMax) - b.Width;
                    sgX = Double.NaN;
                }

                var code = OverlapCode(iB, b);
                // Bit 2 means the vertical ranges overlap, so the items sit side by side and
                // edge-to-edge or gutter-spaced X snaps make sense.
                if ((code & 2) != 0)
                {
                    if (CheckSnap(b.XMin-iB.XMax, ref eX))
                    {
                        tX = sX = iB.XMax;
                        sgX = Double.NaN;
                    }
                    if (CheckSnap(b.XMax-iB.XMin, ref eX))
                    {
                        sX = (tX = iB.XMin) - b.Width;
                        sgX = Double.NaN;
                    }

                    // Matches b's left edge one gutter to the right of the item; tX marks the item
                    // edge and sgX marks b's new edge, so both guides are drawn.
                    if (CheckSnap(b.XMin-drag-iB.XMax, ref eX))
                        sgX = sX = (tX = iB.XMax) + drag;
                    if (CheckSnap(b.XMax+drag-iB.XMin, ref eX))
                        sX = (sgX = (tX = iB.XMin) - drag) - b.Width;
                }
                if (CheckSnap(b.YMin-iB.YMin, ref eY))
                {
                    tY = sY = iB.YMin;
                    sgY = Double.NaN;
                }
                if (CheckSnap(b.YMax-iB.YMax, ref eY))
                {
                    sY = (tY = iB.YMax) - b.Height;
                    sgY = Double.NaN;
                }

                // Bit 1 means the horizontal ranges overlap, enabling stacked Y snaps above or
                // below the item.
                if ((code & 1) != 0)
                {
                    if (CheckSnap(b.YMin-iB.YMax, ref eY))
                    {
                        tY = sY = iB.YMax;
                        sgY = Double.NaN;
                    }
                    if (CheckSnap(b.YMax-iB.YMin, ref eY))
                    {
                        sY = (tY = iB.YMin) - b.Height;
                        sgY = Double.NaN;
                    }

                    if (CheckSnap(b.YMin-drag-iB.YMax, ref eY))
                        sgY = sY = (tY = iB.YMax) + drag;
                    if (CheckSnap(b.YMax+drag-iB.YMin, ref eY))
                        sY = (sgY = (tY = iB.YMin) - drag) - b.Height;
                }
            }

            AddSnapLine(tX, Double.NaN);
            AddSnapLine(sgX, Double.NaN);
            AddSnapLine(Double.NaN, tY);
            AddSnapLine(Double.NaN, sgY);

            // Translating by the difference keeps width and height unchanged.
            if (!sX.IsNaN())
                b = b.Translated(sX-b.XMin, 0);
            if (!sY.IsNaN())
                b = b.Translated(0, sY-b.YMin);

            return b;
        }

        /// <summary>
        /// Like GetMoveSnaps, but only the edges named by dir are tested and moved, and their new
        /// values are written straight into b. Here labels need a stroke to be targets, fill alone
        /// is not enough, and items with a selected envelope are not skipped.
        /// </summary>
        internal Bound2 GetResizeSnaps(Bound2 b, EDir9 dir)
        {
            EraseSnaps();
            if (UI.CtrlPressed)
                return b;

            var drag = mReport.Settings.RepGutter;
            var eX = 8 / Scale;
            var eY = 8 / Scale;
            var tX = Double.NaN;
            var tY = Double.NaN;
            var sgX = Double.NaN;
            var sgY = Double.NaN;
            var sX1 = Double.NaN;
            var sY1 = Double.NaN;
            var sX2 = Double.NaN;
            var sY2 = Double.NaN;
            
            var ms = mReport.Settings.PageSize;
            var mg = mReport.Settings.RepMargin;
            var mgX1 = mg.Left;
            var mgX2 = ms.X - mg.Right;
            var mgY1 = mg.Top;
            var mgY2 = ms.Y - mg.Bottom;

            // For a corner direction both components apply; an edge direction makes one of these
            // match none of the tested cases.
            var eY1 = dir.Vertical();
            var eX1 = dir.Horizontal();

            if (eX1 == EDir9.W && CheckSnap(b.XMin-mgX1, ref eX))
            {
                tX = sX1 = mgX1;
                sgX = Double.NaN;
            }
            if (eX1 == EDir9.E && CheckSnap(b.XMax-mgX2, ref eX))
            {
                tX = sX2 = mgX2;
                sgX = Double.NaN;
            }
            if (eY1 == EDir9.N && CheckSnap(b.YMin-mgY1, ref eY))
            {
                tY = sY1 = mgY1;
                sgY = Double.NaN;
            }
            if (eY1 == EDir9.S && CheckSnap(b.YMax-mgY2, ref eY))
            {
                tY = sY2 = mgY2;
                sgY = Double.NaN;
            }

            foreach(var i in mData)
            {
                if (i.Item.IsSelected)
                    continue;

                if (i.Item is RILabel)
                {
                    var s = i.Item.Settings;
                    if (s.StrokeColor == Color32.Nil || s.StrokeWidth < 1e-3)
                        continue;
                }

                var iB = i.Item.Bound;
                var code = OverlapCode(iB, b);

                if (eX1 == EDir9.E)
                {
                    if (CheckSnap(b.XMax-iB.XMax, ref eX))
                    {
                        tX = sX2 = iB.XMax;
                        sgX = Double.NaN;
                    }
                    if ((code & 2) != 0)
                    {
                        // Here the gutter match is tested before direct adjacency, so on an equal
                        // error the gutter match is kept, because CheckSnap rejects ties.
                        if (CheckSnap(b.XMax - (iB.XMin-drag), ref eX))
                            sX2 = sgX = (tX = iB.XMin) - drag;
                        if (CheckSnap(b.XMax-iB.XMin, ref eX))
                        {
                            tX = sX2 = iB.XMin;
                            sgX = Double.NaN;
                        }
                    }
                }
                if (eX1 == EDir9.W)
                {
                    if (CheckSnap(b.XMin-iB.XMin, ref eX))
                    {
                        tX = sX1 = iB.XMin;
                        sgX = Double.NaN;
                    }
                    if ((code & 2) != 0)
                    {
                        if (CheckSnap(b.XMin - (iB.XMax+drag), ref eX))
                            sX1 = sgX = (tX = iB.XMax) + drag;
                        if (CheckSnap(b.XMin-iB.XMax, ref eX))
                        {
                            tX = sX1 = iB.XMax;
                            sgX = Double.NaN;
                        }
                    }
                }
                if (eY1 == EDir9.N)
                {
                    if (CheckSnap(b.YMin-iB.YMin, ref eY))
                    {
                        tY = sY1 = iB.YMin;
                        sgY = Double.NaN;
                    }
                    if ((code & 1) != 0)
                    {
                        if (CheckSnap(b.YMin - (iB.YMax+drag), ref eY))
                            sY1 = sgY = (tY = iB.YMax) + drag;
                        if (CheckSnap(b.YMin-iB.YMax, ref eY))
                        {
                            tY = sY1 = iB.YMax;
                            sgY = Double.NaN;
                        }
                    }
                }
                if (eY1 == EDir9.S)
                {
                    if (CheckSnap(b.YMax-iB.YMax, ref eY))
                    {
                        tY = sY2 = iB.YMax;
                        sgY = Double.NaN;
                    }
                    if ((code & 1) != 0)
                    {
                        if (CheckSnap(b.YMax - (iB.YMin-drag), ref eY))
                            sY2 = sgY = (tY = iB.YMin) - drag;
                        if (CheckSnap(b.YMax-iB.YMin, ref eY))
                        {
                            tY = sY2 = iB.YMin;
                            sgY = Double.NaN;
                        }
                    }
                }
            }

            AddSnapLine(tX, Double.NaN);
            AddSnapLine(sgX, Double.NaN);
            AddSnapLine(Double.NaN, tY);
            AddSnapLine(Double.NaN, sgY);

            // Values are cast to float, the type these Bound2 fields take.
            if (!sX1.IsNaN())
                b.XMin = (float)sX1;
            if (!sX2.IsNaN())
                b.XMax = (float)sX2;
            if (!sY1.IsNaN())
                b.YMin = (float)sY1;
            if (!sY2.IsNaN())
                b.YMax = (float)sY2;
            return b;
        }
        
        /// <summary>
        /// Selects every item touching rect when iCrossing is set, or only items fully inside it
        /// otherwise. The last matching item in mData gets the sizing handles; if nothing matches,
        /// the current selection is left alone.
        /// </summary>
        internal void Select(Bound2 rect, bool iCrossing)
        {
            RItemVM item = null;
            var sel = new List<RItem>();

            foreach(var i in mData)
            {
                var over = iCrossing ? i.Item.Bound.Intersects(rect) : rect.Contains(i.Item.Bound);
                if (over)
                {
                    sel.Add(i.Item);
                    item = i;
                }
            }

            if (item != null)
            {
                Sizing = item;
                BHub.Selection = sel;
            }
        }

        /// <summary>
        /// Fits the window into the owner's actual size, keeping the aspect ratio. Example: an
        /// 800x600 frame and a 624x824 window give Scale = min(1.28, 0.73) = 0.73.
        /// </summary>
        internal void UpdateXfm()
        {
            var w = mFrame.ActualWidth;
            var h = mFrame.ActualHeight;
            var vw = mWindow.Width;
            var vh = mWindow.Height;
            var vc = (Point2)mWindow.Center;

            Scale = Math.Min(w/vw, h/vh);

            var group = new TransformGroup();
            // The translation comes first in the group, in unscaled units, moving the window
            // center to the frame center before scaling.
            group.Children.Add(new TranslateTransform(w/Scale/2 - vc.X, h/Scale/2 - vc.Y));
            group.Children.Add(new ScaleTransform(Scale, Scale));
            RenderTransform = group;
        }

        internal void ZoomExtents()
        {
            mWindow = new Bound2(-12, -12, mPaper.Width+12, mPaper.Height+12);
            UpdateXfm();
        }

        /// <summary>
        /// Rebuilds view models only when empty: the constructor fills them for the first load, and
        /// OnUnloaded clears them.
        /// </summary>
        void OnLoaded()
        {
            mReport.Items.Changed += RItemsChanged;
            mReport.PWatch(ReportChanged);
            if (mData.Count == 0)
                mData.AddRange(mReport.Items.Select(item => new RItemVM(this, item)).ToList());
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                // The press point is stored in the canvas's own untransformed coordinates.
                mPtPan = e.GetPosition(this);
                mPanning = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (mPanning)
            {
                // A middle button released outside this control is noticed here and ends panning.
                if ((e.MiddleButton & MouseButtonState.Pressed) == 0)
                {
                    mPanning = false;
                    return;
                }

                var pt = e.GetPosition(this);
                // Shifting the window by the pointer's offset brings the grabbed page point back
                // under the pointer, so mPtPan never needs updating.
                mWindow = mWindow.Translated(mPtPan.X-pt.X, mPtPan.Y-pt.Y);
                UpdateXfm();
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            mPanning = false;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            var pt = e.GetPosition(this);
            // Scrolling back enlarges the window by 10/9 to zoom out; scrolling forward shrinks it
            // to 0.9 to zoom in, with the pointer position passed to InflatedF.
            var d = e.Delta < 0 ? 10d/9 : 0.9;
            mWindow = mWindow.InflatedF(d, pt.ToPoint2());
            UpdateXfm();
        }
        
        void OnUnloaded()
        {
            mReport.Items.Changed -= RItemsChanged;
            mReport.PUnwatch(ReportChanged);
            mData.ForEach(a => a.Detach());
            mData.Clear();
        }

        void RItemsChanged(object sender, AListEventArgs ev)
        {
            // The item is read at the event index before the action is checked; actions other than
            // Add and Remove are ignored.
            var item = mReport.Items[ev.Index];

            switch (ev.Action)
            {
                case AListAction.Add:
                    mData.Add(new RItemVM(this, item));
                    break;
                
                case AListAction.Remove:
                    var itemVM = mData.FirstOrDefault(a => a.Item == item);
                    if (itemVM != null)
                    {
                        itemVM.Detach();
                        mData.Remove(itemVM);
                    }
                    break;
            }
        }

        void ReportChanged(object obj, EProp prop)
        {
            var rep = mReport;
            var s = rep.Settings;

            switch (prop)
            {
                case EProp.Index:
                    // In the Flats view, items are processed top to bottom, then by bottom, then
                    // left to right. Each one is given its stacked bound while Hub.Modified runs,
                    // and its original bound is restored afterwards. Any difference between
                    // YActual and the stacked bottom moves the stacked bounds of all later items.
                    // Example: an item stacked at Y 0 to 10 reporting YActual 15 pushes every
                    // later item down by 5.
                    if (mReport.View == Report.EView.Flats)
                    {
                        var items = rep.Items.OrderBy(a => a.Bound.YMin).ThenBy(a => a.Bound.YMax).ThenBy(a => a.Bound.XMin).ToList();
                        var bnds = new Dictionary<RItem, Bound2>();
                        foreach (var i in items)
                            bnds[i] = i.Bound;

                        for (var k=0; k<items.Count; ++k)
                        {
                            var i = items[k];
                            var bnd = i.Bound;
                            i.Bound = bnds[i];
                            Hub.Modified(i);
                            var y = i.YActual - i.Bound.YMax;
                            i.Bound = bnd;
                            if (!y.IsZero())
                            {
                                for (var j=k+1; j<items.Count; ++j)
                                {
                                    var x = items[j];
                                    var y2 = bnds[x].Translated(0, y);
                                    bnds[x] = y2;
                                }
                            }
                        }
                    }
                    else
                        mReport.Items.ForEach(Hub.Modified);
                    break;
                
                case EProp.RepoSheetSize:
                    mPaper.Width = s.PageSize.X;
                    mPaper.Height = s.PageSize.Y;
                    UpdateXfm();
                    // A new sheet size also moves the margin outline, so control continues into
                    // the settings case.
                    goto case EProp.ReportSettings;

                case EProp.ReportSettings:
                    var bndMgn = new Bound2((float)s.RepMargin.Left, 
                        (float)s.RepMargin.Top, 
                        (float)(s.PageSize.X - s.RepMargin.Right), 
                        (float)(s.PageSize.Y - s.RepMargin.Bottom));
                    this.Position(mMargin, bndMgn);
                    break;
            }
        }

        /// <summary>
        /// Draws a full-page vertical line at x, or, when x is NaN, a horizontal line at y; when
        /// both are NaN, nothing is drawn.
        /// </summary>
        void AddSnapLine(double x, double y)
        {
            if (x.IsNaN() && y.IsNaN())
                return;
            
            var settings = mReport.Settings;
            var l = new Line 
            { 
                X1 = 0,
                Y1 = 0,
                X2 = settings.PageSize.X,
                Y2 = settings.PageSize.Y
            };
            if (!x.IsNaN())
                l.X1 = l.X2 = x;
            else
                l.Y1 = l.Y2 = y;
                
            l.StrokeThickness = 0.25;
            l.Stroke = Brushes.Gray;
            mSnaps.Add(l);
            Children.Add(l);
        }

        /// <summary>
        /// Accepts err only when its absolute value beats minErr by more than 1e-3, then lowers
        /// minErr to it; ties and near-ties keep the earlier match.
        /// </summary>
        static bool CheckSnap(double err, ref double minErr)
        {
            err = Math.Abs(err);
            if (err < minErr-1e-3)
            {
                minErr = err;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Starts with both bits set and clears bit 2 when the Y ranges are disjoint and bit 1 when
        /// the X ranges are disjoint; touching ranges still count as overlapping. Example: Y 0 to
        /// 10 and Y 12 to 20 clear bit 2.
        /// </summary>
        static int OverlapCode(Bound2 a, Bound2 b)
        {
            int r = 3;
            if (a.YMin > b.YMax || b.YMin > a.YMax) r &= ~2;
            if (a.XMin > b.XMax || b.XMin > a.XMax) r &= ~1;
            return r;
        }
    }
}
