/*
 * Shows a window where the user picks a standard shape from a strip of icons, edits its size
 * parameters, picks a repeat pattern with its own parameters, and clicks a marker on a preview to
 * choose the holding point. Choosing a shape or pattern fills its parameter grid from a table of
 * defaults per case. It then swaps in arrays remembered in static dictionaries, so settings carry
 * over between editor instances. Every spin box edit, selection change or marker click sets
 * mShapes to null. The Shapes property then rebuilds the pattern on its next read and sets
 * HoldingPt. On closing, the current choices are written back to the static fields.
 */
using Flux.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using System.Windows.Media;
using static System.Windows.Media.Brushes;
using WP = System.Windows.Point;
using W = System.Windows;
using System.Windows.Input;
using static Flux.Theme;
using static Flux.UI;
using static Flux.Geo;
using static Flux.XL;
using static Flux.FBrush;

namespace Flux;

/// <summary>Standard shape editor</summary>
public class StdShapeEditor : FXWindow
{
    #region Fields
    /// <summary>
    /// Selected shape. The setter compares against it, so its starting value of Circle decides
    /// whether restoring sPrevShape triggers a reload.
    /// </summary>
    ShapeId mSelShape = ShapeId.Circle;
    /// <summary>
    /// Selected pattern. It starts at the enum's zero value, which is the first value the Pattern
    /// setter compares against.
    /// </summary>
    EPattern mPattern;
    /// <summary>
    /// The highlighted marker on the preview canvas. MakeShapePattern reads its Tag tuple (segment
    /// index, position) to pick HoldingPt.
    /// </summary>
    Ellipse mPrevEll;
    Grid mMainPanel = new() { Margin = Geo.Thk(4) };
    /// <summary>
    /// Grid of label and spin box pairs, one row per shape parameter, refilled on each shape load.
    /// </summary>
    Grid mShapeParamsPanel = new() { Margin = Geo.Thk(4, 8, 0, 4) };
    Grid mPatternParamsPanel = new() { Margin = Geo.Thk(4, 4, 0, 0) };
    Grid mBottomGrid = new() { Margin = Geo.Thk(0, 2, 0, 0) };
    Border mShapeDescBdr = new();
    Border mPatternImageBdr = new();
    /// <summary>
    /// Holds one tile per shape. It is also walked on close to detach the icon images.
    /// </summary>
    WrapPanel mWPanel;
    /// <summary>
    /// Preview area for holding-point markers. Its 200 by 200 size puts the shape origin at canvas
    /// point (100, 100).
    /// </summary>
    Canvas mCanvas = new() { Width = 200, Height = 200, Margin = Geo.Thk(4, 4, 0, 0),
        Background = FBrush.CtrlBgrd};
    /// <summary>
    /// Maps each shape to its tile, so the selection highlight can move without searching the
    /// panel.
    /// </summary>
    Dictionary<ShapeId, Label> mImgMap = [];//for reverse lookup
    /// <summary>
    /// Values in stored units. For shapes that are not circular, the last slot is the rotation
    /// angle in degrees.
    /// </summary>
    double[] mShapeParamVals;
    double[] mPatternParamVals;
    /// <summary>
    /// Parallel to mShapeParamVals; per slot, it decides whether UI.UnitScale applies to the
    /// displayed value.
    /// </summary>
    EWidgetInput[] mShapeParamTypes;
    EWidgetInput[] mPatternParamTypes;
    /// <summary>
    /// Cached pattern result. Null means it is stale and will be rebuilt by the Shapes getter.
    /// </summary>
    List<Pline> mShapes;
    /// <summary>
    /// Distinct keeps one entry per numeric value if enum names alias one another, so mImgMap.Add
    /// never meets a duplicate key. None gets no tile.
    /// </summary>
    static ShapeId[] sShapes = [.. Enum.GetValues<ShapeId>().Where(s => s != ShapeId.None).Distinct()];
    /// <summary>
    /// Combo box item i shows sPatterns[i].
    /// </summary>
    static EPattern[] sPatterns = Enum.GetValues<EPattern>();
    /// <summary>
    /// Arrays per shape, shared by all editor instances. LoadShapeParams restores them, so a shape
    /// reopens with the values last used.
    /// </summary>
    static Dictionary<ShapeId, (double[], EWidgetInput[])> sShapeParamValues = [];
    static Dictionary<EPattern, (double[], EWidgetInput[])> sPatternValues = [];
    /// <summary>
    /// Kept across instances: written on close and restored by the constructor.
    /// </summary>
    static ShapeId sPrevShape = ShapeId.Circle;
    static EPattern sPRevPattern;
    /// <summary>
    /// Scale for the large description images of both shape and pattern.
    /// </summary>
    const double DESC_IMAGE_SCALING_F = 1.5;
    /// <summary>
    /// Scale for the tile icons. For example, an icon with 60 by 40 bounds gets an 18 by 12 border.
    /// </summary>
    const double ICON_SCALING_F = 0.3;
    #endregion

    #region Init
    /// <summary>Constructor</summary>
    public StdShapeEditor()
    {
        Init(shapeAndPattern.XL(), EFlag.PosMemo | EFlag.SizeMemo | EFlag.Resizeable
            | EFlag.SizeToContent | EFlag.CloseOnEsc, null, null);
        // Row 0 holds the shape picker. Row 1 holds the bottom grid, with pattern controls in
        // column 0 and the preview canvas in column 1.
        mMainPanel.RowDefinitions.Add(new() { Height = GridLength.Auto }); //shapes
        mMainPanel.RowDefinitions.Add(new() { Height = GridLength.Auto });//pattern
        Panel.Add(mMainPanel);
        for (int i = 0; i < 2; ++i)
            mBottomGrid.ColumnDefinitions.Add(new());
        mMainPanel.Add(mBottomGrid, 1);
        mBottomGrid.Add(mCanvas, 0, 1);
        // Shapes load before the pattern control, so RefreshHoldingPtsControl has set mPrevEll
        // before MakeShapePattern can read its tag.
        AddShapeImages();
        AddPatternCtl();
        // Saving on Closing means the static state holds the final edits for the next editor.
        Closing += (a, b) => ClearAndSaveOnClose();
        return;

        void AddShapeImages()
        {
            var imgPanel = new StackPanel { Orientation = Orientation.Horizontal,
                Margin = Geo.Thk(0, 0, 0, 2), MinHeight=220, Background = CtrlBgrd};
            mMainPanel.Add(imgPanel);
            mWPanel = new() { Width = 220, Margin = Geo.Thk(2) };
            // One 24 by 24 tile per shape. Tag carries the ShapeId, so the shared click handler
            // needs no lookup.
            foreach (var sh in sShapes)
            {
                var lbl = new Label { Width = 24, Height = 24, Padding = Geo.Thk(0),
                    Margin = Geo.Thk(1), Tag = sh, ToolTip = Markdown.Render(sh.XL()),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Center };
                var tb = UI.GetShapeImage(sh, iIcon: true) as VecdrawPanel;
                // A render transform does not change layout size, so the border below is sized
                // explicitly to the scaled bounds.
                tb.RenderTransform = new ScaleTransform(ICON_SCALING_F, ICON_SCALING_F);
                var irect = tb.GeoBounds;
                var fbdr = new Border { Margin = new W.Thickness(2),
                    Width = irect.Width * ICON_SCALING_F, Height = irect.Height * ICON_SCALING_F,
                    Child = tb };
                lbl.Content = fbdr;
                mWPanel.Children.Add(lbl);
                mImgMap.Add(sh, lbl);
                // Clicking a tile goes through SelShape, which ignores a click on the shape
                // already selected.
                lbl.MouseDown += void (a, b) => SelShape = (ShapeId)(a as Label).Tag;
            }
            var descLbl = new Label { MinWidth = 150, MinHeight = 150, Background = FBrush.TranslucentBgrd,
                Padding = Geo.Thk(0), Margin = Geo.Thk(4, 8, 4, 4),
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Content = mShapeDescBdr};//shape image
            imgPanel.Add(mWPanel).Add(descLbl).Add(mShapeParamsPanel);
            // If sPrevShape equals the starting Circle, the setter returns at once, so the
            // highlight and parameter load below are done directly. Otherwise they repeat what the
            // setter already did.
            SelShape = sPrevShape;
            mImgMap[sPrevShape].Background = White;
            LoadShapeParams();
        }

        void AddPatternCtl()
        {
            var patPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Margin = Geo.Thk(0, 4, 4, 0), Background = CtrlBgrd, MinWidth = 340
            };
            var sp = new StackPanel
            {
                Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left,
                Margin = Geo.Thk(4)
            };
            var lbl = new Label { Content = ePattern.XL(),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            // Items are the localized names in sPatterns order.
            var cb = new ComboBox { ItemsSource = sPatterns.Select(p => p.XL()),
                    Margin = Geo.Thk(4, 4, 0, 0), Width = 80 };
            sp.Add(lbl).Add(cb);
            // SelectedIndex is cast straight to EPattern. This matches only while the enum values
            // run 0, 1, 2 … in the order Enum.GetValues returns them.
            cb.SelectionChanged += void (a, b) =>
                this.Pattern = (EPattern)(a as ComboBox).SelectedIndex;
            // Setting SelectedIndex from its initial unselected state raises SelectionChanged,
            // which may already switch Pattern. The next line makes the pattern match either way.
            cb.SelectedIndex = (int)sPRevPattern;
            this.Pattern = sPRevPattern;
            var imgPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var descLbl = new Label { MinWidth = 150, MinHeight = 150, Background = FBrush.TranslucentBgrd,
                Padding = Geo.Thk(0), Margin = Geo.Thk(8, 4, 4, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Content = mPatternImageBdr};
            imgPanel.Add(descLbl).Add(mPatternParamsPanel);
            patPanel.Add(sp).Add(imgPanel);
            mBottomGrid.Add(patPanel);
            // Called directly because the setter returns early when the remembered pattern equals
            // mPattern's starting value, which would leave the parameter panel unfilled.
            LoadPatternImage();
        }
    }

    #endregion
    #region Properties
    /// <summary>
    /// The point in shape coordinates picked as the grab point. It is set only when
    /// MakeShapePattern yields a non-empty pattern; otherwise it keeps its previous value.
    /// </summary>
    public Point2 HoldingPt { get; private set; }
    public IEnumerable<Pline> Shapes
    {
        // Builds on demand, since a null cache means something changed since the last build. Each
        // element is passed through Clone before it is returned. If ShapeMaker returns null, the
        // result is null and the next read tries again.
        get
        {
            if (mShapes == null)
                MakeShapePattern();
            return mShapes?.Select(s => s.Clone());
        }
    }
    ShapeId SelShape
    {
        // Before switching, the outgoing shape's arrays are offered to the static store. TryAdd
        // leaves an existing entry alone. When an entry exists, LoadShapeParams already adopted
        // that very array, and spin box edits write into it in place.
        set
        {
            if (value == mSelShape)
                return;

            mImgMap[mSelShape].Background = Transparent;
            sShapeParamValues.TryAdd(mSelShape, (mShapeParamVals, mShapeParamTypes));
            // The assignment inside the indexer updates mSelShape before the new tile is
            // highlighted and its parameters loaded.
            mImgMap[mSelShape = value].Background = White;
            LoadShapeParams();
            mShapes = null;
        }
    }
    EPattern Pattern
    {
        set
        {
            // Unlike SelShape, this overwrites the stored entry for the outgoing pattern, then
            // loads the new pattern's values and invalidates the cache.
            if (value == mPattern)
                return;

            if (sPatternValues.ContainsKey(mPattern))
                sPatternValues[mPattern] = (mPatternParamVals, mPatternParamTypes);
            else
                sPatternValues.Add(mPattern, (mPatternParamVals, mPatternParamTypes));

            mPattern = value;
            LoadPatternImage();
            mShapes = null;
        }
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Shapes whose parameter list has no trailing rotation angle.
    /// </summary>
    bool IsCircular => mSelShape == ShapeId.Circle || mSelShape == ShapeId.Curve2
        || mSelShape == ShapeId.Curve2Mirror;
    /// <summary>
    /// For example, Hexagon [30, 20, 0] yields [30, 20], while Curve2 [20, 60, 5] is passed whole.
    /// </summary>
    double[] ShapeParamValsOnly => IsCircular
        ? mShapeParamVals//param values only
        : mShapeParamVals.Take(mShapeParamVals.Length - 1).ToArray();//without last one for angle
    /// <summary>Builds the pattern, possibly empty, and its holding point</summary>
    void MakeShapePattern()
    {
        mShapes = new();
        double angle;
        // Shapes that are not circular take their rotation from the last slot, stored in degrees
        // and passed through D2R; circular ones use 0.
        if (IsCircular)
            angle = 0;
        else
            angle = mShapeParamVals[mShapeParamVals.Length - 1].D2R();
        // The shape is built at the origin, so the holding points below are in shape coordinates.
        StdShapeDesc ssd = new StdShapeDesc(mSelShape, Point2.Zero, angle, ShapeParamValsOnly);
        mShapes = ShapeMaker.MakePattern(ssd, mPattern, mPatternParamVals)?.ToList();
        if (mShapes != null && mShapes.Count != 0)
        {
            // For both array types the holding point is fixed at the origin, whatever marker is
            // selected.
            if (mPattern == EPattern.CircularArray || mPattern == EPattern.ArcArray)
            {
                HoldingPt = Point2.Zero;
                return;
            }
            var first = mShapes[0];
            // The marker's tag names the picked spot: (-1, -1) is the origin marker, (i, 0) is
            // segment i's start, (i, 0.5) its midpoint and (i, -1) its centre. The index taken
            // from the unrotated preview is applied to the first element of the pattern.
            var tag = mPrevEll.Tag as Tuple<int, double>;
            if (tag.Item1 == -1 && tag.Item2 == -1)
            {
                HoldingPt = Point2.Zero;
                return;
            }
            var seg = first[tag.Item1];
            // For example, tag (2, 0.5) gives the midpoint of segment 2 of the first shape; any
            // tag other than -1 or 0.5 falls to the start point A.
            HoldingPt = tag.Item2 == -1 ? seg.Center : tag.Item2 == 0.5 ? seg.Midpoint : seg.A;
        }
    }

    /// <summary>
    /// The loop below indexes labels, values and kinds by the same i, so within a case all three
    /// arrays must have equal length.
    /// </summary>
    void LoadShapeParams()
    {
        string[] label = null;
        switch (mSelShape)
        {
            case ShapeId.Circle:
                label = [gr8XL_D.XL()];
                // A single value with no angle slot, matching IsCircular. new EWidgetInput[1]
                // holds the enum's zero value.
                mShapeParamVals = [20];
                mShapeParamTypes = new EWidgetInput[1];
                break;
            case ShapeId.IPentagon:
                label = [edgeXL_C.XL(), eAngleXL.XL()];
                mShapeParamVals = [20, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Helix:
                label = [edgeXL_C.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [20, 2, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Curve:
                label = [edgeXL_C.XL(), radiusXL_F.XL(), eAngleXL.XL()];
                mShapeParamVals = [20, 24, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Dodecagon:
                label = [edgeXL_C.XL(), longXL_A.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.RndDodecagon:
                label = [edgeXL_C.XL(), longXL_A.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 2, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.IOctagon:
                label = [edgeXL_C.XL(), longXL_A.XL(), shortXL_B.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 2, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Hexagon:
                label = [edgeXL_C.XL(), heightXL_G.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Heptagon:
            case ShapeId.IHexagon:
            case ShapeId.IHeptagon:
                label = [heightXL_G.XL(), longXL_A.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Helical:
                label = [edgeXL_C.XL(), longXL_A.XL(), heightXL_G.XL(), eAngleXL.XL()];
                mShapeParamVals = [40, 30, 8, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.RndHexagon:
                label = [edgeXL_C.XL(), longXL_A.XL(), shortXL_B.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 8, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.RndHexFill:
                label = [edgeXL_C.XL(), longXL_A.XL(), centerXL_E.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 30, 0];
                // The third slot here is an Angle kind, so it is shown without unit scaling.
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle, EWidgetInput.Angle];
                break;
            case ShapeId.JiaJiao:
                label = [edgeXL_C.XL(), longXL_A.XL(), eAngleXL.XL()];
                mShapeParamVals = [24, 18, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Curve2:
            case ShapeId.Curve2Mirror:
                // These Curve2 variants have no rotation slot. The second value is an Angle kind
                // and is left unscaled.
                label = [gr8XL_D.XL(), centerXL_E.XL(), width_.XL()];
                mShapeParamVals = [20, 60, 5];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Angle, EWidgetInput.Default];
                break;
            case ShapeId.GouKui:
            case ShapeId.GouKuiMir:
                label = [edgeXL_C.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian25:
                label = [edgeXL_C.XL(), longXL_A.XL(), heightXL_G.XL(), eAngleXL.XL()];
                mShapeParamVals = [35, 8, 28, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian26:
                label = [edgeXL_C.XL(), longXL_A.XL(), heightXL_G.XL(), eAngleXL.XL()];
                mShapeParamVals = [40, 8, 30, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian27:
                label = [edgeXL_C.XL(), longXL_A.XL(), heightXL_G.XL(), eAngleXL.XL()];
                mShapeParamVals = [25, 10, 30, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian28:
                label = [edgeXL_C.XL(), longXL_A.XL(), heightXL_G.XL(), eAngleXL.XL()];
                mShapeParamVals = [36, 12, 30, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian29:
            case ShapeId.XinJian30:
                label = [edgeXL_C.XL(), longXL_A.XL(), heightXL_G.XL(), eAngleXL.XL()];
                mShapeParamVals = [35, 5, 25, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian31:
                label = [edgeXL_C.XL(), heightXL_G.XL(), eAngleXL.XL()];
                mShapeParamVals = [20, 25, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian32:
            case ShapeId.XinJian33:
                label = [edgeXL_C.XL(), longXL_A.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 3, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Br0Rad:
                label = [edgeXL_C.XL(), centerXL_E.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 60, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Angle, EWidgetInput.Angle];
                break;
            case ShapeId.Br0RadTr0:
                label = [edgeXL_C.XL(), centerXL_E.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 60, 3, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Angle, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.BrBr:
                label = [edgeXL_C.XL(), longXL_A.XL(), centerXL_E.XL(), eAngleXL.XL()];
                mShapeParamVals = [25, 20, 10, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle, EWidgetInput.Angle];
                break;
            case ShapeId.BrBrTr:
                label = [edgeXL_C.XL(), longXL_A.XL(), centerXL_E.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [25, 20, 10, 3, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Pen:
            case ShapeId.Pen60:
                label = [edgeXL_C.XL(), centerXL_E.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 60, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Angle, EWidgetInput.Angle];
                break;
            case ShapeId.PenTr:
            case ShapeId.Pen60Tr:
            case ShapeId.PenTrH:
                label = [edgeXL_C.XL(), centerXL_E.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 60, 3, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Angle, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian24:
                label = [edgeXL_C.XL(), longXL_A.XL(), heightXL_G.XL(), eAngleXL.XL()];
                mShapeParamVals = [40, 8, 30, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian34:
                label = [edgeXL_C.XL(), longXL_A.XL(), gr5.XL(), radius2.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 12, 5, 25, 10, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian35:
                label = [edgeXL_C.XL(), longXL_A.XL(), widOut.XL(), widSpline.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 200, 210, 3, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian38:
                label = [edgeXL_C.XL(), longXL_A.XL(), widOut.XL(), widSpline.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 200, 100, 4, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian36:
                label = [edgeXL_C.XL(), longXL_A.XL(), shortXL_B.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [20, 30, 6, 10, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian37:
                label = [gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [20, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian39:
                label = [edgeXL_C.XL(), heightXL_G.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [18, 20, 4, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.XinJian40:
                label = [edgeXL_C.XL(), longXL_A.XL(), gr8XL_D.XL(), eAngleXL.XL()];
                mShapeParamVals = [30, 20, 3, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case ShapeId.Ellipse:
                label = [edgeXL_C.XL(), longXL_A.XL(), widOut.XL(), widSpline.XL(), axis1.XL(), axis2.XL(), eAngleXL.XL()];
                mShapeParamVals = [40, 12, 3, 4, 5, 6, 0];
                mShapeParamTypes = [EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
        };
        // The preview is drawn from the values set in the switch, before the remembered ones below
        // replace them. It also resets the chosen marker to the origin.
        RefreshHoldingPtsControl(ShapeMaker.Make(mSelShape, ShapeParamValsOnly));
        // A remembered entry replaces the defaults by reference, so later edits change the stored
        // array directly.
        if (sShapeParamValues.ContainsKey(mSelShape))
            (mShapeParamVals, mShapeParamTypes) = sShapeParamValues[mSelShape];
        var tb = UI.GetShapeImage(mSelShape, iIcon: false) as VecdrawPanel;
        tb.RenderTransform = new ScaleTransform(DESC_IMAGE_SCALING_F, DESC_IMAGE_SCALING_F);
        var rb = tb.DrawBounds;
        mShapeDescBdr.Width = rb.Width * DESC_IMAGE_SCALING_F;
        mShapeDescBdr.Height = rb.Height * DESC_IMAGE_SCALING_F;
        mShapeDescBdr.Child = tb;
        // The old label and spin box pairs are removed before the new ones are added.
        mShapeParamsPanel.Children.Clear();
        for (int i = 0; i < 2; ++i)
            mShapeParamsPanel.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        for (int i = 0; i < label.Length; ++i)
            mShapeParamsPanel.RowDefinitions.Add(new() { Height = GridLength.Auto });
        for (int i = 0; i < label.Length; ++i)
        {
            var lbl = new Label { MinWidth = 50, Content = label[i],
                HorizontalContentAlignment = HorizontalAlignment.Right,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center};
            // Values of the Default kind are shown multiplied by UI.UnitScale; angles are shown as
            // stored.
            var control = new FSpinBox(mShapeParamVals[i] * GetScale(mShapeParamTypes[i]), -1000, 1000, 1, 1)
            {
                MinWidth = 70, Margin = Geo.Thk(2), Tag = i, HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The index comes from Tag because the for-loop variable i is one variable shared by
            // every lambda. Read after the loop, it would equal label.Length.
            control.ValueChanged += (sender, e) =>
            {
                var cntl = sender as FSpinBox;
                int ind = (int)cntl.Tag;
                // This reverses the display scaling: with a scale of 2, a stored 20 shows as 40,
                // and entering 50 stores 25.
                mShapeParamVals[ind] = cntl.Value / GetScale(mShapeParamTypes[ind]);
                mShapes = null;
            };
            mShapeParamsPanel.Add(lbl, i, 0).Add(control, i, 1);
        }
    }

    //picture that shows how pattern param values affect the pattern
    void LoadPatternImage()
    {
        string[] label = null;
        // EPattern.Single has no case, so label stays null and the arrays keep their previous
        // contents. The early return below keeps the loop from reading label.
        switch (mPattern)
        {
            case EPattern.LinearArray:
                label = new string[] { spacing.XL(), count.XL(), eAngleXL.XL() };
                mPatternParamVals = [50, 4, 0];
                mPatternParamTypes = [EWidgetInput.Default, EWidgetInput.Number, EWidgetInput.Angle];
                break;
            case EPattern.GridArray:
                label = new string[] { numRow.XL(), numCol.XL(), rowStep.XL(), colStep.XL(), eAngleXL.XL() };
                mPatternParamVals = [4, 4, 50, 50, 0];
                mPatternParamTypes = [EWidgetInput.Number, EWidgetInput.Number, EWidgetInput.Default, EWidgetInput.Default, EWidgetInput.Angle];
                break;
            case EPattern.CircularArray:
                label = new string[] { radius.XL(), count.XL(), angleStart.XL() };
                mPatternParamVals = [50, 6, 0];
                mPatternParamTypes = [EWidgetInput.Default, EWidgetInput.Number, EWidgetInput.Angle];
                break;
            case EPattern.ArcArray:
                label = new string[] { radius.XL(), count.XL(), spacing.XL(), angleStart.XL() };
                mPatternParamVals = [50, 3, 30, 30];
                mPatternParamTypes = [EWidgetInput.Default, EWidgetInput.Number, EWidgetInput.Default, EWidgetInput.Angle];
                break;
        }
        // As for shapes, a remembered entry replaces the defaults by reference, so edits go
        // straight into the stored array.
        if (sPatternValues.ContainsKey(mPattern))
            (mPatternParamVals, mPatternParamTypes) = sPatternValues[mPattern];
        var tb = UI.GetPatternImage(mPattern) as VecdrawPanel;
        tb.RenderTransform = new ScaleTransform(DESC_IMAGE_SCALING_F, DESC_IMAGE_SCALING_F);
        var rb = tb.DrawBounds;
        mPatternImageBdr.Width = rb.Width * DESC_IMAGE_SCALING_F;
        mPatternImageBdr.Height = rb.Height * DESC_IMAGE_SCALING_F;
        mPatternImageBdr.Child = tb;
        mPatternParamsPanel.Children.Clear();
        // Single has no parameters, so only its image is shown.
        if (mPattern == EPattern.Single)
            return;
        for (int i = 0; i < 2; ++i)
            mPatternParamsPanel.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        for (int i = 0; i < label.Length; ++i)
            mPatternParamsPanel.RowDefinitions.Add(new() { Height = GridLength.Auto });
        for (int i = 0; i < label.Length; ++i)
        {
            var lbl = new Label { Content = label[i],
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center };
            // Counts and angles are shown unscaled; lengths are multiplied by UI.UnitScale.
            var control = new FSpinBox(mPatternParamVals[i] * GetScale(mPatternParamTypes[i]), -1000, 1000, 1, 1)
            {
                MinWidth = 70, Margin = Geo.Thk(2), Tag = i, HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Uses the same Tag-based indexing as the shape spin boxes.
            control.ValueChanged += (sender, e) =>
            {
                var cntl = sender as FSpinBox;
                int ind = (int)cntl.Tag;
                mPatternParamVals[ind] = cntl.Value / GetScale(mPatternParamTypes[ind]);
                mShapes = null;
            };
            mPatternParamsPanel.Add(lbl, i, 0).Add(control, i, 1);
        }
    }

    /// <summary>
    /// Only Default-kind inputs use UI.UnitScale; Number and Angle inputs use 1.
    /// </summary>
    double GetScale(EWidgetInput e) => e == EWidgetInput.Default? UI.UnitScale : 1;

    void ClearAndSaveOnClose()
    {
        // A WPF element can have only one parent. Clearing these Child references removes the
        // image panels from this window's borders, so they can be placed in another container.
        mShapeDescBdr.Child = mPatternImageBdr.Child = null;
        mWPanel.Children.OfType<Label>().ForEach(lbl => (lbl.Content as Border).Child = null);
        // Remembers the selection and overwrites the stored arrays, so the next editor opens where
        // this one left off.
        sPrevShape = mSelShape;
        sPRevPattern = mPattern;
        sShapeParamValues[mSelShape] = (mShapeParamVals, mShapeParamTypes);
        sPatternValues[mPattern] = (mPatternParamVals, mPatternParamTypes);
    }

    /// <summary>
    /// Draws the shape at four times scale around the canvas centre and adds a clickable marker for
    /// each candidate holding point. For example, a vertex at (10, -5) becomes (140, 80) on the 200
    /// by 200 canvas.
    /// </summary>
    void RefreshHoldingPtsControl(Pline pline)
    {
        const double RAD = 5;
        mCanvas.Children.Clear();
        var org = Geo.P2(mCanvas.Width / 2, mCanvas.Height / 2);
        Matrix2 m = Matrix2.Scaling(Point2.Zero, 4, 4) * Matrix2.Translation(org.X, org.Y);
        pline = pline.Xform(m);
        var path = new Path { Stroke = BA.Clr(50, 50, 50).ToBrush(), Fill = BA.Clr(224, 224, 230).ToBrush(),
            StrokeThickness = 1, Data = pline.ToGeometry() };
        mCanvas.Children.Add(path);
        // The origin marker starts selected (yellow) with tag (-1, -1), so each refresh resets the
        // holding point to the shape origin.
        var ep = new Ellipse { Stroke = Black, StrokeThickness = .5, Fill = Yellow, Width = 2 * RAD, Height = 2 * RAD,
            Tag = Tuple.Create(-1, -1.0) };
        mCanvas.Children.Add(ep);
        mPrevEll = ep;
        Canvas.SetLeft(ep, mCanvas.Width / 2 - RAD);
        // ZIndex 1 keeps the markers above the path so they stay clickable.
        W.Controls.Panel.SetZIndex(ep, 1);
        Canvas.SetTop(ep, mCanvas.Height / 2 - RAD);
        ep.MouseDown += HoldingPt_MouseDown;
        // Each segment gets a marker at its start A, tagged (i, 0).
        for (int i = 0; i < pline.Count; ++i)
        {
            var seg = pline[i];
            var e = new Ellipse { Stroke = Black, Fill = White, StrokeThickness = .5, Width = 2 * RAD,
                Height = 2 * RAD, Tag=Tuple.Create(i, 0.0) };
            mCanvas.Children.Add(e);
            Canvas.SetLeft(e, seg.A.X - RAD);
            W.Controls.Panel.SetZIndex(e, 1);
            Canvas.SetTop(e, seg.A.Y - RAD);
            e.MouseDown += HoldingPt_MouseDown;

            // Curved segments also get a midpoint marker and, when the centre is away from the
            // origin, a centre marker.
            if (seg.IsCurved)
            {
                var mdle = seg.Midpoint;
                e = new Ellipse { Stroke = Black, Fill = White, StrokeThickness = .5, Width = 2 * RAD,
                    Height = 2 * RAD, Tag=Tuple.Create(i, 0.5) };
                mCanvas.Children.Add(e);
                Canvas.SetLeft(e, mdle.X - RAD);
                Canvas.SetTop(e, mdle.Y - RAD);
                W.Controls.Panel.SetZIndex(e, 1);
                e.MouseDown += HoldingPt_MouseDown;
                // pline was transformed, so centres are compared with org in canvas coordinates. A
                // centre at the origin would sit under the origin marker.
                if (!seg.Center.EQ(org))//circular arc but not full circle
                {
                    e = new Ellipse { Stroke = Black, Fill = White, StrokeThickness = .5, Width = 2 * RAD,
                        Height = 2 * RAD, Tag=Tuple.Create(i, -1.0) };
                    mCanvas.Children.Add(e);
                    e.MouseDown += HoldingPt_MouseDown;
                    Canvas.SetLeft(e, seg.Center.X - RAD);
                    Canvas.SetTop(e, seg.Center.Y - RAD);
                    W.Controls.Panel.SetZIndex(e, 1);
                }
            }
        }
        mCanvas.RenderTransformOrigin = new WP(0.5, 0.5);
        // Mirrors the canvas about its horizontal mid-line (origin 0.5, 0.5) so that positive y
        // points up. For example, canvas y 80 appears at 120.
        mCanvas.RenderTransform = new MatrixTransform(1, 0, 0, -1, 0, 0);//flip vert
        return;

        // Moves the yellow highlight to the clicked marker and invalidates the cache, so the next
        // Shapes read recomputes HoldingPt from that marker's tag.
        void HoldingPt_MouseDown(object sender, MouseButtonEventArgs p)
        {
            var ep = sender as Ellipse;
            mPrevEll.Fill = White;
            ep.Fill = Yellow;
            mPrevEll = ep;
            mShapes = null;
        }
    }
    #endregion
}
