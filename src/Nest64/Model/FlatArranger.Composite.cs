namespace Flux
{
    /// <summary>An arrangement of placed parts is a composite technology</summary>
    public partial class FlatArranger : ICompositeFlatTech
    {
    }
}
