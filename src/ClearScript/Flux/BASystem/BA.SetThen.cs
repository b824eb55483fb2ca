namespace Flux
{
    public static partial class BA
    {
        /// <summary>Sets the field to value and, if that changed it, calls then; returns true if it changed</summary>
        public static bool Set<T>(ref T field, T value, Action then)
        {
            if (!Set(ref field, value)) return false;
            then?.Invoke();
            return true;
        }
    }
}
