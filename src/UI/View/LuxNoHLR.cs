namespace Flux;

/// <summary>A scope in which lines are drawn over the model instead of hidden by it; optionally on a given layer.</summary>
public sealed class LuxNoHLR : IDisposable
{
    public LuxNoHLR(ELayer layer = ELayer.None)
    {
        mLayer = Lux.Layer;
        mHLR = Lux.HiddenLineRemoval;
        Lux.HiddenLineRemoval = false;
        if (layer != ELayer.None) Lux.Layer = layer;
    }

    public void Dispose()
    {
        Lux.HiddenLineRemoval = mHLR;
        Lux.Layer = mLayer;
    }

    private readonly ELayer mLayer;
    private readonly bool mHLR;
}
