using System.IO;
using System.Runtime.CompilerServices;

namespace Flux
{
    /// <summary>Debugging switches, named in the FLUX_DEBUG environment variable (comma-separated EDbg names)</summary>
    public enum EDbg
    {
        /// <summary>Translated texts are marked with ∆</summary>
        XLDebug,
        /// <summary>Vector images show their bounds</summary>
        VecBounds,
        /// <summary>The open dialog does not read the file for its preview</summary>
        UIReadOpenExt,
        /// <summary>Model entities show their numbers</summary>
        NumberEntities,
        /// <summary>Documents are not saved</summary>
        NoSave,
        /// <summary>All dimensions are shown in inches</summary>
        InchDebug,
        /// <summary>Generated fold code is shown in a viewer</summary>
        FXView,
        /// <summary>Generated bend code is run at once</summary>
        AutoRunBNC,
    }

    /// <summary>Debugging aids: switches, one-time warnings and assertions</summary>
    public static class Debug
    {
        /// <summary>Is the debugging switch on?</summary>
        public static bool GetBool(EDbg flag) => sFlags.Contains(flag);
        static readonly HashSet<EDbg> sFlags = (Environment.GetEnvironmentVariable("FLUX_DEBUG") ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(a => Enum.TryParse<EDbg>(a, true, out var f) ? f : (EDbg?)null).OfType<EDbg>().ToHashSet();

        /// <summary>Prints a developer message the first time it is given</summary>
        public static void WarnOnce(string message)
        {
            lock (sWarned)
                if (!sWarned.Add(message)) return;
            FX.Out(EOut.Detail, message);
        }
        static readonly HashSet<string> sWarned = new();

        /// <summary>Reports a broken assumption (with the caller's place) as an error message</summary>
        public static void Assert(bool condition, string message = null, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            if (!condition) FX.Out(EOut.Error, $"Assertion failed at {Path.GetFileName(file)}:{line} {message}");
        }
    }
}
