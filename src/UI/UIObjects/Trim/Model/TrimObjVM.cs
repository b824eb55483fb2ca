namespace Flux;

/// <summary>Shows one selectable object of the trim views (a contour, a cut path, a marker...), of the fold view (a tool's
/// proxy) or of the KB40 pallet (a station, a stack) with a draw callback.</summary>
public class TrimObjVM(object obj, Action draw, IEnumerable<VModel> children = null) : VModel(obj)
{
    public override void Draw() => draw();
    public override VModel GetChildVM(int n) => n < mKids.Count ? mKids[n] : null;

    readonly List<VModel> mKids = children?.ToList() ?? [];
}
