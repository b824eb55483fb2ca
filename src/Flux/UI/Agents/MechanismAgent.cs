/*
 * When activated, builds a scene from the part's raw mechanism, wrapped for display and framed by
 * its bound, and publishes it as the UI scene. Deactivation drops only the agent's own reference.
 */
namespace Flux;

public class MechanismAgent : PartEditAgent
{
    public MechanismAgent(PartEditor editor) : base(editor)
    {
        
    }
    
    
    public override void Activate(bool active)
    {
        base.Activate(active);
        
        if (active)
        {
            var m = MechanismVM.Make(mPart.RawMech);
            var w = MakeWrapperVM(m);
            var b = mPart.RawMech.Bound;
            mScene = new Scene(w, b)
            {
                Viewpoint = Viewpoint.Isometric
            };
            Lux.UIScene = mScene;
        }
        else
            mScene = null;
    }
}
