/*
 * Renders a small vector drawing as a WPF control, parsed from text made of blocks shaped name {
 * key=value ... }. The constructor first sets up named style layers, then tokenizes the text and
 * hands each block to a loader. A pline block becomes a polyline on a layer; dim1p, dim2p and
 * dim3p blocks become leader, linear and angular dimensions, each prebuilt as lines, arrowheads
 * and text geometry. Loading also builds a drawing bound over everything and a geometry bound
 * without the axis layer. OnRender draws polylines, then dimensions on top, shifted by the bound's
 * minimum so the picture starts at the origin; icon mode drops dimensions and axis lines.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Flux.Internal;
using System.Windows.Media;

namespace Flux
{
    internal class VecdrawPanel : UserControl
    {
        #region Impl

        /// <summary>
        /// Prebuilt dimensions, drawn after all polylines so they sit on top.
        /// </summary>
        private readonly List<Dim> mDims = new List<Dim>();
        /// <summary>
        /// Styles looked up by name; "dim" is added first, so the mLayers[0] fallback used by the
        /// dimension code is the dim style.
        /// </summary>
        private readonly List<VLayer> mLayers = new List<VLayer>();
        /// <summary>
        /// Layer name paired with each polyline, in load order, which is also draw order.
        /// </summary>
        private readonly List<(string, Pline)> mGeos = new List<(string, Pline)>();
        private readonly FastTypeface mFT = new FastTypeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal);
        /// <summary>
        /// Union of every polyline and dimension bound; OnRender and the draw methods subtract its
        /// minimum corner.
        /// </summary>
        private Bound2 mDrawBound = Bound2.Empty;   // translated as a whole to start at the origin
        /// <summary>
        /// Like mDrawBound but without dimensions or axis-layer polylines; icon mode places
        /// polylines by this bound instead.
        /// </summary>
        private Bound2 mGeoBound = Bound2.Empty;
        /// <summary>
        /// Set at the start of each OnRender and used by DrawGeo and DrawDim, so those are only
        /// called while rendering.
        /// </summary>
        private DrawingContext mDC;
        private readonly string mText;
        private readonly bool miIcon;


        /// <summary>
        /// Arrowhead length; each triangle's base spans ArrowH/3 on either side of its axis.
        /// </summary>
        private const double ArrowH = 4;
        /// <summary>
        /// Below this distance between p1 and p2, a linear dimension puts its arrows outside the
        /// extension lines.
        /// </summary>
        private const double MinLengthFor2PtDim = 10;


        #endregion

        #region Public

        /// <summary>
        /// InitLayers must run before LoadDrawing, because the dimension loaders read the dim
        /// layer's font and size while loading.
        /// </summary>
        public VecdrawPanel(string text, bool iIcon = false)
        {
            mText = text;
            miIcon = iIcon;
            InitLayers();
            LoadDrawing();
        }


        /// <summary>
        /// Includes dimensions and axis lines; GeoBounds holds only non-axis polylines.
        /// </summary>
        public Bound2 DrawBounds => mDrawBound;
        public Bound2 GeoBounds => mGeoBound;

        #endregion

        protected override void OnRender(DrawingContext dc)
        {
            mDC = dc;
            // Debug outlines: red dotted for the drawing bound, green dotted for the geometry
            // bound, both in the same shifted coordinates as the content.
            if (Debug.GetBool(EDbg.VecBounds))
            {
                if (!miIcon)
                {
                    // The drawing bound moved to start at 0,0, which is where the content is
                    // drawn.
                    Bound2 dr = mDrawBound.Translated(-mDrawBound.XMin, -mDrawBound.YMin);
                    Pen p1 = new Pen(Brushes.Red, 1) { DashStyle = DashStyles.Dot };
                    p1.Freeze();
                    mDC.DrawRectangle(null, p1, new Rect(dr.XMin, dr.YMin, dr.Width, dr.Height));
                }

                Pen p2 = new Pen(Brushes.Green, 1) { DashStyle = DashStyles.Dot };
                p2.Freeze();
                // In icon mode polylines are placed relative to the geometry bound, so the green
                // frame is also measured from it.
                Bound2 drg = miIcon ? mGeoBound : mDrawBound;
                Bound2 gr = mGeoBound.Translated(-drg.XMin, -drg.YMin);
                mDC.DrawRectangle(null, p2, new Rect(gr.XMin, gr.YMin, gr.Width, gr.Height));
            }

            // Polylines first, then dimensions, so dimension lines and text paint over filled
            // shapes.
            mGeos.ForEach(tup => DrawGeo(tup.Item2, tup.Item1));
            mDims.ForEach(DrawDim);
        }

        private void InitLayers()
        {
            mLayers.Add(new VLayer("dim") { Stroke = BA.Clr(128, 128, 128).ToBrush(), Font = "Segoe UI", FontSize=9, LineType = DashStyles.Solid, LineWidth = 0.5 });
            mLayers.Add(new VLayer("geo") { Stroke = BA.Clr(50, 50, 50).ToBrush(), Fill = BA.Clr(224, 224, 230).ToBrush(), LineWidth = 1.0, LineType = DashStyles.Solid});
            mLayers.Add(new VLayer("axis") { Stroke = BA.Clr(50, 50, 50).ToBrush(), LineType = DashStyles.Dot, LineWidth = 0.5});
            mLayers.Add(new VLayer("icon") { Stroke = Brushes.Black, Fill = Brushes.Transparent, LineWidth = 4, LineType = DashStyles.Solid });
        }

        private void LoadDrawing()
        {
            // The regex joins runs of non-space characters and double-quoted sections into one
            // token, so path="M0,0 L5,5" stays a single token.
            List<string> tokens = Regex.Matches(mText, @"(?:""[^""]*""|\S)+").Select(a => a.Value).ToList();   // a quoted value keeps its spaces

            // An expression must have the form <name> { <key=value> ... }
            for (int i = 0; i < tokens.Count; i++)
                if (tokens[i + 1] != "{")
                    Fatal("Invalid input");
                else
                {
                    // Tokens from i+2 up to the first "}" are the block's parameters; after
                    // loading, i is set to the brace and the loop's increment moves to the next
                    // block name.
                    for (int j = i + 2; j < tokens.Count; j++)     // from i+2, look for closing curly brace
                        if (tokens[j] == "}")
                        {
                            // For tokens ["pline","{","a=1","b=2","}"] with i=0 and j=4 this takes
                            // 2 tokens, ["a=1","b=2"].
                            string[] pars = tokens.Skip(i + 2).Take(j - i - 2).ToArray();
                            Load(tokens[i], pars);
                            i = j;      // put i at the curly brace 
                            break;
                        }
                }

            // compute draw and geo bounds
            foreach ((string layer, Pline pline) in mGeos)
            {
                // Dimensions are unioned only into the drawing bound below, so the geometry bound
                // covers polylines alone, minus the axis layer.
                Bound2 b = pline.Bound;
                mDrawBound.Union(b);
                if (layer != "axis")
                    mGeoBound.Union(b);
            }
            mDims.ForEach(dim => mDrawBound.Union(dim.Bound));
        }


        /// <summary>
        /// Keys other than layer and path are ignored, and a key given twice keeps its last value;
        /// the layer defaults to "geo".
        /// </summary>
        private void LoadPline(string[] pars)
        {
            Pline pline = null;
            string layer = "geo";
            foreach (string bit in pars)
            {
                // Splitting on '=' keeps only the text between the first and second '=' as the
                // value.
                string[] keyval = bit.Split('=');
                string key = keyval[0];
                string val = keyval[1].Unquote();
                switch (key)
                {
                    case "layer":
                        layer = val;
                        break;
                    case "path":
                        pline = new Pline(val);
                        break;
                }
            }
            mGeos.Add((layer, pline));
        }

        /// <summary>
        /// Fills come from the layer only for closed polylines; open ones are only stroked.
        /// </summary>
        private void DrawGeo(Pline pline, string layer)
        {
            Bound2 b = mDrawBound;
            if (miIcon)
            {
                // Axis lines are left out of icons, and every other polyline takes the icon
                // layer's style.
                if (layer == "axis")
                    return;
                layer = "icon";
                b = mGeoBound;
            }
            // Works on a clone so the stored polyline keeps its original coordinates for the next
            // render.
            Geometry g = pline.Clone().Move(-b.XMin, -b.YMin).ToGeometry();
            VLayer? vl = mLayers.FirstOrDefault(l => l.Name == layer);
            Brush? fill = pline.IsClosed ? vl?.Fill : null;
            mDC.DrawGeometry(fill, GetPen(vl), g);
        }

        /// <summary>
        /// Builds a leader: a line from the text point to p1, a 10-unit horizontal tail at the text
        /// point, text beside the tail and one arrowhead at p1.
        /// </summary>
        private void LoadDim1p(string[] pars)
        {
            string text = "";
            Point2 p1 = Point2.Zero, ptxt = Point2.Zero;
            foreach (string bit in pars)
            {
                string[] keyval = bit.Split('=');
                string key = keyval[0];
                string val = keyval[1];
                switch (key)
                {
                    case "p1":
                        p1 = new Point2(val);
                        break;
                    case "ptext":
                        ptxt = new Point2(val);
                        break;
                    case "text":
                        text = val.Unquote();
                        break;
                }
            }
            VLayer lyr = mLayers.FirstOrDefault(l => l.Name == "dim") ?? mLayers[0];
            var dimlines = new List<Pline> { Pline.MakeLine(ptxt, p1) };
            // When the text point is left of p1 the tail and text go leftward, otherwise
            // rightward.
            bool r2l = ptxt.X - p1.X < 0;
            dimlines.Add(Pline.MakeLine(ptxt, new Point2(ptxt.X + (r2l ? -10 : 10), ptxt.Y)));
            // Only used to measure the text width, so left-running text can end 1 unit before the
            // text point.
            FormattedText ft = new FormattedText(text, BA.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(lyr.Font), lyr.FontSize, lyr.Stroke, BA.DPIScale);
            GlyphRun gr = mFT.MakeGlyphRun(text, lyr.FontSize, new Point(r2l ? ptxt.X - ft.Width - 1 : ptxt.X + 1, ptxt.Y - 2), out double w);
            var arrowheads = new List<Pline>();
            // Template triangle with its tip at the origin and its base ArrowH along +X; rotating
            // toward ptxt puts the tip on p1 with the base toward the text.
            Pline next = new Pline($"M0,0L{ArrowH},{-ArrowH / 3}L{ArrowH},{ArrowH / 3}Z");
            Pline r = next.Rotate(p1.AngleTo(ptxt)).Move(p1.X, p1.Y);
            arrowheads.Add(r);
            mDims.Add(new Dim(dimlines, arrowheads, gr.BuildGeometry()));
        }

        /// <summary>
        /// Builds an angular dimension at vertex p2 between the arms through p1 and p3, with the
        /// arc passing through the text point.
        /// </summary>
        private void LoadDim3P(string[] pars)
        {
            string text = "";
            Point2 p1 = Point2.Zero, p2 = Point2.Zero, p3 = Point2.Zero, ptxt = Point2.Zero;
            foreach (string bit in pars)
            {
                string[] keyval = bit.Split('=');
                string key = keyval[0];
                string val = keyval[1];
                switch (key)
                {
                    case "p1":
                        p1 = new Point2(val);
                        break;
                    case "p2":
                        p2 = new Point2(val);
                        break;
                    case "p3":
                        p3 = new Point2(val);
                        break;
                    case "ptext":
                        ptxt = new Point2(val);
                        break;
                    case "text":
                        text = val.Unquote();
                        break;
                }
            }
            // Extend the dim lines to the radius of the text point
            double dist12 = p2.DistTo(ptxt), dist1T = p1.DistTo(p2), distTO = p2.DistTo(p3);
            // The parameter is negative, so the point lies beyond p1, away from p2; with p2=(0,0),
            // p1=(10,0) and ptxt 20 from p2, t=-(20-10)/10=-1 gives (20,0), 20 from the vertex.
            Point2 p12 = new Segment(p1, p2).GetPointAt(-(dist12 - dist1T) / dist1T);
            // Fraction dist12/distTO along p2→p3 puts this point at the text point's radius too,
            // e.g. 20/40=0.5 on a 40-long arm.
            Point2 pT3 = new Segment(p2, p3).GetPointAt(dist12 / distTO);
            VLayer lyr = mLayers.FirstOrDefault(l => l.Name == "dim") ?? mLayers[0];

            // The arm lines run from p1 and p3 out to the arc radius.
            var dimlines = new List<Pline> { Pline.MakeLine(p1, p12), Pline.MakeLine(p3, pT3) };
            // Three-point segment from pT3 through the text point to p12, so the arc passes
            // through where the text sits.
            Segment seg = new Segment(pT3, ptxt, p12);
            dimlines.Add(seg.ToPline());

            var arrowheads = new List<Pline>();
            // These two angles must point the arrows inward on both ends of the arc
            double t = Math.Min(ArrowH / (2.0 * seg.Length), 0.49);
            // Adding π to the end slope turns the second arrow to face back along the arc.
            double angleFromA = seg.GetSlopeAt(t), angleFromB = seg.GetSlopeAt(1.0 - t) + Math.PI;
            arrowheads.Add(GetAngularArrow(seg.A, angleFromA));
            arrowheads.Add(GetAngularArrow(seg.B, angleFromB));

            FormattedText ft = new FormattedText(text, BA.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(lyr.Font), lyr.FontSize, lyr.Stroke, BA.DPIScale);
            double textW = ft.Width, textH = ft.Height;


            // Text offset depends on the direction of the text point from the vertex, in
            // normalized degrees; the first range that matches wins.
            var angle = p2.AngleTo(ptxt);
            int ianglenorm = (int)Geo.NormalizeAngle(angle).R2D();
            if (ianglenorm.Between(45, 135))
                ptxt = ptxt.Move(-textW / 2, -textH / 4);       // above the line
            else if (ianglenorm.Between(-45, 45))
                ptxt = ptxt.Move(-textW - 1, textH / 4);        // to the left of the line
            else if (ianglenorm.Between(-135, -45))
                ptxt = ptxt.Move(-textW / 2, textH / 2);        // below the line
            else
                ptxt = ptxt.Move(1, textH / 4);                 // to the right of the line
            GlyphRun gr = mFT.MakeGlyphRun(text, lyr.FontSize, ptxt.ToPoint(), out double w);

            mDims.Add(new Dim(dimlines, arrowheads, gr.BuildGeometry()));
        }

        /// <summary>
        /// Triangle with its tip at pt and its base ArrowH away along the given angle, ArrowH/3 to
        /// each side.
        /// </summary>
        private static Pline GetAngularArrow(Point2 pt, double angle)
        {
            Point2 tip = pt.RadialMove(ArrowH, angle);
            Point2 left = tip.RadialMove(-ArrowH/3, angle + System.Math.PI/2);
            Point2 right = tip.RadialMove(ArrowH / 3, angle + System.Math.PI / 2);
            return new Pline(new List<Point2> { pt, left, right });
        }

        /// <summary>
        /// Builds a linear dimension between p1 and p2; an optional angle in degrees sets the
        /// measuring direction, otherwise it follows p1→p2.
        /// </summary>
        private void LoadDim2P(string[] pars)
        {
            string text = "";
            Point2 p1 = Point2.Zero, p2 = Point2.Zero, ptxt = Point2.Zero;
            double angle = double.NaN;
            foreach (string bit in pars)
            {
                string[] keyval = bit.Split('=');
                string key = keyval[0];
                string val = keyval[1];
                switch (key)
                {
                    case "p1":
                        p1 = new Point2(val);
                        break;
                    case "p2":
                        p2 = new Point2(val);
                        break;
                    case "ptext":
                        ptxt = new Point2(val);
                        break;
                    case "text":
                        text = val.Unquote();
                        break;
                    case "angle":
                        angle = (val.ToDouble()).D2R();
                        break;
                }
            }

            // Squared distances avoid a square root: 10*10=100, so points 8 apart (64) count as
            // small.
            bool small = p1.DistToSq(p2) < MinLengthFor2PtDim * MinLengthFor2PtDim;
            if (angle.IsNaN())
                angle = p1.AngleTo(p2);

            // Make the dimension rectangular
            p1 = p1.Rotate(-angle).MoveY(-2.5);
            p2 = p2.Rotate(-angle).MoveY(-2.5);
            ptxt = ptxt.Rotate(-angle);
            // p1 and p2 projected onto the dimension line through the text point.
            Point2 p1left = Geo.P2(p1.X, ptxt.Y);
            Point2 p2left = Geo.P2(p2.X, ptxt.Y);
            // Extension lines end ArrowH further in -Y of the rotated frame than the dimension
            // line.
            Point2 p1top = Geo.P2(p1.X, p1left.Y - ArrowH);
            Point2 p2top = Geo.P2(p2.X, p2left.Y - ArrowH);

            // Undo the rotation of the points back into the original coordinate system
            p1 = p1.Rotate(angle); p2 = p2.Rotate(angle);
            ptxt = ptxt.Rotate(angle);
            p1left = p1left.Rotate(angle); p2left = p2left.Rotate(angle);
            p1top = p1top.Rotate(angle); p2top = p2top.Rotate(angle);

            VLayer lyr = mLayers.FirstOrDefault(l => l.Name == "dim") ?? mLayers[0];
            var dimlines = new List<Pline>();
            var arrowheads = new List<Pline>();

            // Extension lines
            dimlines.Add(Pline.MakeLine(p1, p1top));
            dimlines.Add(Pline.MakeLine(p2, p2top));

            // Too little room between the extension lines: short stubs run outward from each end
            // and the arrows point in from outside.
            if (small)
            {
                // A negative argument puts each stub's end outside the span, on the side away from
                // the other end.
                Point2 extp1left = Point2.Along(p1left, p2left, -3), extp2left = Point2.Along(p2left, p1left, -3);
                dimlines.Add(Pline.MakeLine(extp1left, p1left));
                dimlines.Add(Pline.MakeLine(extp2left, p2left));

                arrowheads.Add(GetArrow(p1left, extp1left));
                arrowheads.Add(GetArrow(p2left, extp2left));
            }
            else
            {
                // Enough room: one line between the extension lines, with arrowheads at both ends
                // whose bases face each other.
                dimlines.Add(Pline.MakeLine(p1left, p2left));
                arrowheads.Add(GetArrow(p1left, p2left));
                arrowheads.Add(GetArrow(p2left, p1left));
            }
            FormattedText ft = new FormattedText(text, BA.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(lyr.Font), lyr.FontSize, lyr.Stroke, BA.DPIScale);
            double textW = ft.Width, textH = ft.Height;

            // Here the text offset depends on the dimension's direction rather than the text
            // point; for exactly 0 degrees the text is centred, other angles in -45..45 shift 4
            // further left and 1 down.
            int ianglenorm = (int)Geo.NormalizeAngle(angle).R2D();
            if (ianglenorm.Between(45, 135))
                ptxt = ptxt.Move(-textW - 1, textH / 4);         // to the left of the line
            else if (ianglenorm.Between(-45, 45))
                ptxt = ptxt.Move(ianglenorm == 0 ? -textW / 2 : -(textW / 2 + 4), ianglenorm == 0 ? -1 : 1);         // above or below the line
            else if (ianglenorm.Between(-135, -45))
                ptxt = ptxt.Move(textW, textH / 4);              // to the right of the line
            else
                ptxt = ptxt.Move(-textW / 2, -1);                // above the line
            GlyphRun gr = mFT.MakeGlyphRun(text, lyr.FontSize, ptxt.ToPoint(), out double w);

            mDims.Add(new Dim(dimlines, arrowheads, gr.BuildGeometry()));
        }

        /// <summary>
        /// Same triangle as the leader arrow: tip at pa, base ArrowH toward pb.
        /// </summary>
        private static Pline GetArrow(Point2 pa, Point2 pb)
        {
            Pline next = new Pline($"M0,0L{ArrowH},{-ArrowH / 3}L{ArrowH},{ArrowH / 3}Z");
            return next.Rotate(pa.AngleTo(pb)).Move(pa.X, pa.Y);
        }

        /// <summary>
        /// Uses the same shift as DrawGeo so dimensions line up with the polylines they measure.
        /// </summary>
        private void DrawDim(Dim dim)
        {
            VLayer lyr = mLayers.FirstOrDefault(l => l.Name == "dim") ?? mLayers[0];
            Pen pen = GetPen(lyr);
            double dx = -mDrawBound.XMin, dy = -mDrawBound.YMin;
            dim.DimLines.ForEach(p => mDC.DrawGeometry(null, pen, p.Clone().Move(dx, dy).ToGeometry()));
            // Arrowheads are filled with the stroke brush and also outlined with the pen.
            dim.ArrowHeads.ForEach(a => mDC.DrawGeometry(lyr.Stroke, pen, a.Clone().Move(dx, dy).ToGeometry()));
            // The stored text geometry is cloned before a transform is set on it, so the shift is
            // not built into the stored copy.
            Geometry txt = dim.Run.Clone();
            txt.Transform = new TranslateTransform(dx, dy);
            mDC.DrawGeometry(lyr.Stroke, null, txt);
        }

        /// <summary>
        /// Style record for one named layer; Name is fixed, the rest is set by object initializers
        /// in InitLayers.
        /// </summary>
        private class VLayer
        {
            public string Name { get; }
            public DashStyle LineType;
            public double LineWidth;
            public Brush Stroke;
            public Brush Fill;
            public double FontSize;
            public string Font = "";

            public VLayer(string name) => Name = name;
        }

        /// <summary>
        /// One prebuilt dimension in unshifted coordinates: stroked lines, filled arrowheads and
        /// text geometry.
        /// </summary>
        private class Dim
        {
            public List<Pline> DimLines { get; }
            public List<Pline> ArrowHeads { get; }
            public Geometry Run { get; }
            private Bound2 mBound = Bound2.Empty;

            public Dim(List<Pline> dimLines, List<Pline> arrowHeads, Geometry run)
            {
                DimLines = dimLines;
                ArrowHeads = arrowHeads;
                Run = run;
            }

            /// <summary>
            /// Computed on first read and cached; if the union stays empty it is computed again on
            /// every read.
            /// </summary>
            public Bound2 Bound
            {
                get 
                {
                    if (mBound.IsEmpty)
                    {
                        DimLines.ForEach(dl => mBound.Union(dl.Bound));
                        ArrowHeads.ForEach(ah => mBound.Union(ah.Bound));
                        Rect rGlyph = Run.Bounds;
                        // Adds the text's rectangle so long labels widen the drawing bound.
                        mBound.Union(new Bound2(rGlyph.Left, rGlyph.Bottom, rGlyph.Right, rGlyph.Top));
                    }

                    return mBound;
                }
            }
        }

        private static void Fatal(string msg) => throw new Exception(msg);


        /// <summary>
        /// Unknown block names are skipped; in icon mode dimension blocks are skipped too, so icons
        /// hold only polylines.
        /// </summary>
        private void Load(string obj, string[] pars)
        {
            switch (obj)
            {
                case "pline":
                    LoadPline(pars);
                    break;
                case "dim1p":
                    if (!miIcon)
                        LoadDim1p(pars);
                    break;
                case "dim2p":
                    if (!miIcon)
                        LoadDim2P(pars);
                    break;
                case "dim3p":
                    if (!miIcon)
                        LoadDim3P(pars);
                    break;
            }
        }

        /// <summary>
        /// Round caps soften line ends; freezing makes the pen unmodifiable, which lets WPF render
        /// it without tracking changes.
        /// </summary>
        private static Pen GetPen(VLayer? layer)
        {
            Pen p = new Pen(layer.Stroke, layer.LineWidth);
            p.EndLineCap = p.StartLineCap = PenLineCap.Round;
            p.DashStyle = layer.LineType;
            p.Freeze();
            return p;
        }

    }
}
