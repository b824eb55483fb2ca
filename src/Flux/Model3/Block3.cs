namespace Flux;

/// <summary>A named group of 3D entities placed by <see cref="E3Insert"/>s.</summary>
public class Block3(string name)
{
    public string Name { get; set; } = name;
    public List<Entity3> Entities { get; } = [];
    public override string ToString() => Name;
}
