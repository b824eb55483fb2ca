namespace Flux;

/// <summary>A technology of a part (trimming, bending...): what it works on. Panels reach the part through it.</summary>
public abstract class Tech
{
    protected Tech(Part owner) => Owner = owner;

    /// <summary>The part the technology works on</summary>
    public Part Owner { get; }
}
