namespace Flux
{
    /// <summary>A static field whose value is kept between sessions (saved with the settings by FX.SaveSettings);
    /// on a class it marks that the class holds such fields.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public sealed class PStaticAttribute : Attribute;
}
