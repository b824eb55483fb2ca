using Clipper2Lib;

namespace Flux;

/// <summary>Boolean operations on closed plines made of lines (see <see cref="PlineBoolean"/> for the general
/// form). It stands in namespace Flux because its callers there name it beside System.Boolean.</summary>
public static class Boolean
{
    /// <summary>The union of the plines: outlines counter-clockwise, holes clockwise.</summary>
    public static IEnumerable<Pline> Union(IList<Pline> plines) => PlineBoolean.DoOperation(PlineBoolean.EOp.Union, plines);
}
