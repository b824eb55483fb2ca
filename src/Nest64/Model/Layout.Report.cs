namespace Flux
{
    /// <summary>A layout in a report: a thumbnail of each part placed on it, captioned with its name and count</summary>
    public partial class Layout : IThumbnailsSource
    {
        List<Part> PlacedParts => Children.SelectMany(a => a.Singles).Select(a => a.OriginalTech.Dwg?.Owner).Where(a => a != null).Distinct().ToList();

        EThumbnailsFlags IThumbnailsSource.Flags => EThumbnailsFlags.None;
        int IThumbnailsSource.Count => PlacedParts.Count;

        string IThumbnailsSource.GetCaption(int i)
        {
            var part = PlacedParts[i];
            return $"{part.DisplayName} x{Children.SelectMany(a => a.Singles).Sum(a => a.OriginalTech.Dwg?.Owner == part ? a.PartCount : 0)}";
        }

        void IThumbnailsSource.Render(int i, IPageDevice dev, Bound2 rect, int dpi) => ((IPictureSource)PlacedParts[i].Dwg).Render(dev, rect, null);
    }
}
