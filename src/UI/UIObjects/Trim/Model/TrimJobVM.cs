/*
 * Gives the trim model view one child per job component, each drawn as its meshes in a colour
 * taken from its type; while the view is shown, any component's type change redraws it.
 */
namespace Flux;

/// <summary>The trim model view: the job's components, coloured by type, each selectable (TrimModelGlob).</summary>
public class TrimJobVM(TrimJob job) : VModel(job)
{
    public TrimJob Job { get; } = job;

    public override VModel GetChildVM(int n)
    {
        if (n >= Job.TrimModels.Count) return null;
        var model = Job.TrimModels[n];
        // All children are made once, on the first call within range; each callback reads
        // m.ComponentType when it draws, so a retyped component changes colour without remaking
        // them.
        mKids ??= [.. Job.TrimModels.Select(m => new TrimObjVM(m, () => {
            Lux.Layer = ELayer.Model;
            Lux.Color = m.ComponentType switch {
                TrimModel.EComponent.Blank => Color32.Cyan,
                TrimModel.EComponent.Fixture => Color32.DarkGreen,
                _ => Color32.Gray(170),
            };
            foreach (var mesh in m.EnumMeshes()) Lux.DrawMesh(mesh);
        }))];
        return mKids[n];
    }

    protected override void OnShow() => Job.Changed += Redraw;
    protected override void OnHide() => Job.Changed -= Redraw;

    List<VModel> mKids;
}
