using System.Windows.Media.Imaging;

namespace Flux;

/// <summary>Icons by name: "gear".GetUIIcon(32) is the program's icon wad:ui/icons/32/gear.png (see UI.GetUIIcon)</summary>
public static class IconExtensions
{
    public static BitmapSource GetUIIcon(this string name, int size, UI.EIconStyle style = UI.EIconStyle.Normal) => UI.GetUIIcon(name, size, style);
}
