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
    TransferTech,
    TransferMachine = TransferTech,
    Material,
    Shape,
    Nested,

    // Other names of the views above, each the view its callers run in: the 3D model's flexes and planes are edited
    // for unfolding in Model, the fold tool dialog falls back to Drawing/Model/Surface, fold timing and stack data are
    // FoldIt's, the KB40 part panel runs in KB40, the bend cell's gripper, camera and waypoint panels in Bending
    Unfold = Model,
    Thick = Model,
    SOLIDZ = Model,
    SOLIDF = Surface,
    Flat = Drawing,
    DXF = Drawing,
    Fold = FoldIt,
    Timing = FoldIt,
    StackData = FoldIt,
    StackAngle = KB40,
    Part = KB40,
    Cell = Bending,
    Punch = Bending,
    Robot = Bending,
    Waypoint = Bending,
    Waypoints = Bending,
}
