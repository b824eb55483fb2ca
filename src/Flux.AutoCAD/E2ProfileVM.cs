namespace Flux;

/// <summary>Draws a profile entity and tells which of its segments the mouse was last nearest to (the segment the
/// profile's panel steps down to).</summary>
public class E2ProfileVM(E2Profile ent) : Entity2VM(ent)
{
    /// <summary>Index of the profile segment closest to the mouse's last position in the drawing.</summary>
    public int NSeg => ((E2Profile) Ent).Profile.GetClosestSeg(GLMouse.Pos2D);
}
