namespace Flux;

/// <summary>The standard shapes of the shape maker (the number names the shape's picture, wad:ui/shapes/N.vdwg); 0 is no shape</summary>
public enum ShapeId
{
    None = 0, Undef = None,
    Circle, Ellipse, Curve, Curve2, Curve2Mirror,
    IPentagon, IHexagon, IHeptagon, IOctagon,
    Hexagon, Heptagon, Dodecagon, RndHexagon, RndHexFill, RndDodecagon,
    Pen, PenTr, PenTrH, Pen60, Pen60Tr,
    Br0Rad, Br0RadTr0, BrBr, BrBrTr,
    GouKui, GouKuiMir, JiaJiao, Helical, Helix,
    XinJian24, XinJian25, XinJian26, XinJian27, XinJian28, XinJian29, XinJian30, XinJian31,
    XinJian32, XinJian33, XinJian34, XinJian35, XinJian36, XinJian37, XinJian38, XinJian39, XinJian40,
}
