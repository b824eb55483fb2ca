namespace Flux;

/// <summary>Data that a report shows as a picture (RIPicture): a part's drawing, a layout</summary>
public interface IPictureSource
{
    /// <summary>How it can be drawn (vector, 2D/3D only)</summary>
    RIPicture.ERender Flags { get; }

    /// <summary>Draws the picture into rect on the device, with the picture item's settings and props</summary>
    void Render(IPageDevice dev, Bound2 rect, RIPicture picture);
}
