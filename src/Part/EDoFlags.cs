namespace Flux
{
    /// <summary>How a part's view switch (unfold, fold, cutting, bending, folding...) is done and what it redoes.</summary>
    [Flags]
    public enum EDoFlags
    {
        None = 0,
        Zero = None,
        Default = None,
        Silent = 1,
        Sequence = 2,
        Tooling = 4,
        DropTooling = 8,
        ForceRetool = 16,
        InTool = 32,
        Setup = 64,
        Sim = 128,
        Cell = 256,
        Project = 512,
        Rematerialized = 1024,
    }
}
