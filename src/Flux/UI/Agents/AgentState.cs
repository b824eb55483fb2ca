/*
 * Snapshots a scene's view settings when constructed and later writes them back with ApplyTo. A
 * scene with a 3D projection gets its zoom, viewpoint and pan restored; any other scene gets only
 * its 2D bound.
 */
namespace Flux;

public class AgentState
{
   
    private readonly Bound2     mBound2;
    private readonly double     mZoom;
    private readonly Viewpoint  mViewpoint;
    private readonly Vector2    mPan;
    
    
    public AgentState(Scene s)
    {
        var z = s.ZoomFactor;
        var v = s.Viewpoint;
        var p = s.PanVector;
        var b = s.Bound2;
        
        mZoom       = z;
        mViewpoint  = v;
        mPan        = p;
        mBound2     = b;
    }
    
    
    public virtual void ApplyTo(Scene s)
    {
        if (s.Is3DProjection)
        {
            s.ZoomFactor = mZoom;
            s.Viewpoint = mViewpoint;
            s.PanVector = mPan;
        }
        else
            s.Bound2 = mBound2;
    }
}
