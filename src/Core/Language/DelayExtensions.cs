namespace Flux;

/// <summary>Running an action a little later</summary>
public static class DelayExtensions
{
    /// <summary>Runs the action after ms milliseconds, on the calling thread's synchronization context
    /// (the UI thread when called from it), else on a pool thread</summary>
    public static void After(this int ms, Action action)
    {
        var ctx = SynchronizationContext.Current;
        Task.Delay(ms).ContinueWith(_ =>
        {
            if (ctx != null) ctx.Post(_ => action(), null);
            else action();
        }, TaskScheduler.Default);
    }
}
