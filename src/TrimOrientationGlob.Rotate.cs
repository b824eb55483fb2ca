namespace Flux
{
    /// <summary>The quarter turn of the reorient panel (the other half is TrimOrientationGlob.cs).</summary>
    internal partial class TrimOrientationGlob
    {
        private void Rotate90Ccw()
        {
            // The quarter turn is the reorient technology's own; it turns counterclockwise.
            ReorientTech.Tech.Rotate90Ccw();
        }
    }
}
