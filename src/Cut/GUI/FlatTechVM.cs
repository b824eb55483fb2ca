namespace Flux;

/// <summary>Shows the cutting technology of a part at a placement on a sheet (or, with no placement, where it is):
/// its drawing (made by DwgVMMaker) and its steps.</summary>
public class FlatTechVM : CutTechVM
{
    public FlatTechVM(FlatTech tech, FlatArranger.Placement pcmt) : base(tech, pcmt) => FlatTech = tech;

    public FlatTech FlatTech { get; }
}
