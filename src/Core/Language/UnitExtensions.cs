namespace Flux;

/// <summary>Lengths written with the user's unit (as UI.WithUnit)</summary>
public static class UnitExtensions
{
    public static string WithUnit(this double f, int nDecimals = 2) => UI.WithUnit(f, nDecimals);

    public static string WithUnit(this float f, int nDecimals = 2) => UI.WithUnit(f, nDecimals);
}
