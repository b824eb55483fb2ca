using System.Runtime.CompilerServices;

namespace Flux
{
    /// <summary>Features still being tried out; each is on when its name is in the FLUX_EXPERIMENTAL environment variable (comma-separated)</summary>
    public static class Experimental
    {
        /// <summary>The satellite windows move with the main window instead of the screen</summary>
        public static bool WindowMode => On();
        public static bool DiffPartGap => On();
        public static bool UndoCut => On();
        public static bool UndoBend => On();
        public static bool UpdateDuringDrag => On();
        public static bool MCAnalysis => On();
        public static bool CanTurnGripper => On();
        public static bool QuestNesting => On();
        public static bool JupiduOutput => On();
        public static bool DwgRelated => On();

        static bool On([CallerMemberName] string name = "") => sOn.Contains(name);
        static readonly HashSet<string> sOn = new((Environment.GetEnvironmentVariable("FLUX_EXPERIMENTAL") ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), StringComparer.OrdinalIgnoreCase);
    }
}
