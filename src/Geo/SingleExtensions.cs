namespace Flux;

/// <summary>Tests of float numbers that panels call as extensions (a float does not take double's extensions)</summary>
public static class SingleExtensions
{
    public static bool IsNaN(this float a) => float.IsNaN(a);
}
