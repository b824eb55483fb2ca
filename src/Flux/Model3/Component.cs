namespace Flux;

/// <summary>A known component (a bought part, a fixture piece) taught from a solid model: the model, the name it is
/// known by, and the id it got when it was taught (empty until then).</summary>
public class Component(Model3 model)
{
    public Model3 Model { get; } = model;
    public string Name { get; set; }

    /// <summary>Given when the component is taught (the teach dialog was confirmed); empty while not taught.</summary>
    public Guid GUID { get; set; }

    /// <summary>Marks the part's solid model as this component.</summary>
    public void CopyTo(Part part)
    {
        var m = part.SurfaceModel ?? Model;
        m.Category = Model3.ECategory.Component;
        m.IsIdentified = true;
        if (!string.IsNullOrEmpty(Name)) part.Info.Name = Name;
        part.SurfaceModel = m;
        part.IsDirty = true;
    }
}
