namespace Flux
{
    /// <summary>Told by the settings dialog each time a setting is changed.</summary>
    public interface ISheafEditListener
    {
        void OnSheafModified(SH sh);
    }
}
