namespace Flux;

/// <summary>What a thumbnails source supports</summary>
[Flags]
public enum EThumbnailsFlags { None = 0, SupportsDpi = 1 }

/// <summary>Data that a report shows as a grid of small pictures (RIThumbnails): the parts of a layout...</summary>
public interface IThumbnailsSource
{
    EThumbnailsFlags Flags { get; }
    /// <summary>How many thumbnails there are</summary>
    int Count { get; }
    /// <summary>The caption under thumbnail i (null for none)</summary>
    string GetCaption(int i);
    /// <summary>Draws thumbnail i into rect; dpi is the resolution of bitmaps (when SupportsDpi)</summary>
    void Render(int i, IPageDevice dev, Bound2 rect, int dpi);
}
