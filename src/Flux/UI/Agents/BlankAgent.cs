/*
 * On activation or deactivation alike, clears the global UI scene and skips the base class
 * handling.
 */
namespace Flux;

public class BlankAgent : PartEditAgent
{
   
    public BlankAgent(PartEditor editor) : base(editor)
    {
        
    }
    
    
    
    public override void Activate(bool active)
    {
        Lux.UIScene = null;
    }
    
    
    
}
