namespace Flux
{
    /// <summary>The views a part's workflow (<see cref="PartEditor.RunWorkflow"/>) went through.</summary>
    [Flags]
    public enum EWFHistory
    {
        None = 0,
        Drawing = 1,
        Model = 2,
        Cutting = 4,
        Bending = 8,
        Folding = 16,
        Layout = 32,
    }
}
