namespace Flux;

/// <summary>A VModel drawn by a callback.</summary>
public class SimpleVM : VModel
{
    public SimpleVM(Action draw) : base(null) => mDraw = draw;

    /// <summary>True to redraw whenever the zoom changes (screen-sized drawings).</summary>
    public bool RedrawOnZoom { get; init; }

    /// <summary>True when picking must ignore what this VModel draws.</summary>
    public bool NoPick { get; init; }

    public override void Draw()
    {
        if (NoPick && OpenGL.GL.IsPicking) return;
        mDraw?.Invoke();
    }

    protected override void OnShow()
    {
        if (RedrawOnZoom) (mScene = UIScene)?.PWatch(OnScenePropChanged);
    }

    protected override void OnHide()
    {
        mScene?.PUnwatch(OnScenePropChanged);
        mScene = null;
    }

    private void OnScenePropChanged(object sender, EProp prop)
    {
        if (prop == EProp.Zoom) Redraw();
    }

    private readonly Action mDraw;
    private Scene mScene;
}
