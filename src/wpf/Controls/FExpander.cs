using System.Windows;
using System.Windows.Controls;

namespace Flux.Controls;

/// <summary>A collapsible group of a panel: a header and a stack of children (Panel). Whether it is open is remembered
/// under its key for the rest of the session, so a rebuilt panel opens its groups as the user left them.</summary>
public class FExpander : Expander
{
    public FExpander(string header, string key)
    {
        mKey = key;
        Header = new TextBlock { Text = header, FontWeight = FontWeights.SemiBold };
        Content = Panel = new StackPanel { Margin = new Thickness(0, 0, 0, 4) };
        Margin = new Thickness(0, 6, 0, 0);
        IsExpanded = key != null && sExpanded.TryGetValue(key, out var open) && open;
        Expanded += (_, _) => Remember(true);
        Collapsed += (_, _) => Remember(false);
    }

    /// <summary>Where the group's children go</summary>
    public StackPanel Panel { get; }

    void Remember(bool open)
    {
        if (mKey != null) sExpanded[mKey] = open;
    }

    readonly string mKey;
    static readonly Dictionary<string, bool> sExpanded = new();
}
