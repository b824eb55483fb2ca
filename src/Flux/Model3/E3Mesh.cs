namespace Flux;

/// <summary>A 3D entity that is a plain triangle mesh (imported meshes, crash stages, exploded blocks).</summary>
public class E3Mesh(Mesh3 mesh) : Entity3
{
    public Mesh3 Mesh { get; } = mesh;
    public override IEnumerable<Mesh3> EnumMeshes() { yield return Mesh; }
}
