// Stand-in for the Valdano analytics service (an outside web service that collects programming times and user
// actions when FX.ValdanoAnalyticsOn). This stand-in sends nothing.
namespace Flux;

/// <summary>The analytics service: reports how long a part took to program and what the user did.</summary>
public static class ValdanoAnalytics
{
    /// <summary>User actions reported.</summary>
    public enum EUserAction
    {
        CutSequenceChange, WirejointAdded, WirejointRemoved, AddWirejoint, RemoveWirejoint, UpdateMicrojoints,
        UpdateNanojoints, MovePiercePoint,
    }

    /// <summary>Reports the seconds spent programming <paramref name="part"/> (nothing is sent).</summary>
    public static void ProgrammingTime(Part part, int seconds) { }

    /// <summary>Reports a user action on a layout, with the seconds it took (nothing is sent).</summary>
    public static void UserAction(EUserAction action, object layout, double seconds = 0) { }
}
