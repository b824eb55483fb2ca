namespace Flux
{
    /// <summary>A call made later on the UI thread: requests that come before it runs are folded into the one call</summary>
    public sealed class LazyCall(Action action)
    {
        int mPending;

        /// <summary>Asks for the call (once input and rendering are done); does nothing if one is already waiting</summary>
        public void Exec()
        {
            if (Interlocked.Exchange(ref mPending, 1) == 1) return;
            BA.UIPost(() =>
            {   Volatile.Write(ref mPending, 0);
                action();
            });
        }
    }
}
