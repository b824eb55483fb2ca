namespace Flux;

public partial class Model3
{
    /// <summary>The view state (camera) the model view left, to take up again.</summary>
    public AgentState AgentState { get; set; }
}
