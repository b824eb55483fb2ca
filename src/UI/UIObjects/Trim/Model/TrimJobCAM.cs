namespace Flux;

/// <summary>The trimming of a job: one TrimPartCAM per component of type Part.</summary>
public class TrimJobCAM
{
    public TrimJobCAM(TrimTech tech, TrimJob job)
    {
        Tech = tech;
        Subparts = [.. job.TrimModels.Where(a => a.ComponentType == TrimModel.EComponent.Part).Select(a => new TrimPartCAM(this, a))];
    }

    public TrimTech Tech { get; }
    public List<TrimPartCAM> Subparts { get; }
}
