namespace Flux;

/// <summary>The view of a part that PartEditor shows (its Skin); PartEditor makes one agent per view.</summary>
public enum EPartView
{
    /// <summary>No view (a blank agent), also passed through while a view is rebuilt</summary>
    None,
    Hidden = None,
    Design = None,
    Drawing,
    Model,
    Surface,
    Mechanism,
    Layout,
    Bending,
    Bend = Bending,
    BendOp = Bending,
    FoldIt,
    Simulation = FoldIt,
    FoldOp = FoldIt,
    KB40,
    Cutting,
    TrimModel,
    Trim,

    // Views named by other parts of the program that PartEditor has no agent for
    Unfold,
    Fold,
    Thick,
    Flat,
    Punch,
    Timing,
    Cell,
    Robot,
    Waypoint,
    Waypoints = Waypoint,
    TransferTech,
    TransferMachine = TransferTech,
    StackData,
    StackAngle,
    Part,
    Material,
    Shape,
    Nested,
    DXF,
    SOLIDZ,
    SOLIDF,
}
