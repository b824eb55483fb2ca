namespace Flux
{
    /// <summary>What a part is known not to allow.</summary>
    [Flags]
    public enum EPartFlags { None = 0, NotBendable = 1 }
}
