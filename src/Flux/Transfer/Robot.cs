namespace Flux;

/// <summary>A transfer robot model (a device: the cell keeps only its name and how far it reaches from its carriage
/// on the track).</summary>
public sealed record Robot(string Name, double Reach)
{
    static readonly Robot[] sModels = [new("BM150", 2500), new("AB07-L", 1800), new("AB07-R", 1800)];

    /// <summary>The robot model of that name</summary>
    public static Robot Load(string name)
        => sModels.FirstOrDefault(a => a.Name == name) ?? throw new ArgumentException($"Unknown robot model '{name}'", nameof(name));
}
