namespace Flux;

/// <summary>The selectable handle for turning the part on the trim machine (flip, quarter turns).</summary>
public class ReorientTech(TrimTech tech)
{
    public TrimTech Tech { get; } = tech;
}
