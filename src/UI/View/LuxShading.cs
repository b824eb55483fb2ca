namespace Flux;

/// <summary>A scope in which meshes are drawn with the given shading.</summary>
public sealed class LuxShading : IDisposable
{
    public LuxShading(EShading shading)
    {
        mOld = Lux.Shading;
        Lux.Shading = shading;
    }

    public void Dispose() => Lux.Shading = mOld;

    private readonly EShading mOld;
}
