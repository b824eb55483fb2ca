namespace Flux;

/// <summary>Screen-sized symbol drawn at a point by <see cref="Lux.DrawPointMarker"/>.</summary>
public enum EPointMarker2D { Plus, Circle, Plus3D, PlusInTar, RectO, RectOX, Triangle }
