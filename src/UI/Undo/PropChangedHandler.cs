namespace Flux;

/// <summary>Called when property <paramref name="prop"/> of <paramref name="sender"/> changed.</summary>
public delegate void PropChangedHandler(object sender, EProp prop);

/// <summary>Firing a handler chain that may be null.</summary>
public static class PropChangedHandlerExtensions
{
    /// <summary>Calls every handler of the chain; does nothing when nobody watches.</summary>
    public static void Fire(this PropChangedHandler handler, object sender, EProp prop) => handler?.Invoke(sender, prop);
}
