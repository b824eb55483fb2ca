// Renderer stand-in (part of Lux, see Lux.cs): the state of the render pass in progress.
namespace Flux.OpenGL;

/// <summary>What the renderer is doing now.</summary>
public static class GL
{
    /// <summary>True while the frame is drawn for picking rather than for the eye: overlays skip drawing.</summary>
    public static bool IsPicking { get; internal set; }

    /// <summary>True while a simulation runs frames continuously (see <see cref="Lux.StartContinuousRender"/>).</summary>
    public static bool Simulating => Lux.ContinuousRendering;
}
