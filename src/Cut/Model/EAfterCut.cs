namespace Flux
{
    /// <summary>What the machine does after cutting a contour (the action of a FinishRule)</summary>
    public enum EAfterCut
    {
        /// <summary>Goes on with the next cut</summary>
        None,
        /// <summary>Stops (M00) so the operator can take the piece out</summary>
        MachineStop,
        /// <summary>Travels to the next cut at cutting height</summary>
        LowZTravel,
    }
}
